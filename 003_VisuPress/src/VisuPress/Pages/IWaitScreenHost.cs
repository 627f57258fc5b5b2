using System.Threading.Tasks;

namespace VisuPress
{
    /// <summary>
    /// The window that shows the application's wait screen over its pages; the main window of the
    /// running WPF application implements it. minimumDisplayTime is in milliseconds: a hide that
    /// does not ignore it waits until the screen has been shown that long; a negative value keeps
    /// the time set before.
    /// </summary>
    public interface IWaitScreenHost
    {
        Task ShowWaitScreenAsync(string message, int minimumDisplayTime = 0);
        Task ChangeWaitScreenMessageAsync(string message, int minimumDisplayTime = 0);
        Task HideWaitScreenAsync(bool ignoreMinimumDisplayTime = false);
    }
}
