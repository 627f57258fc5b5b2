namespace VisuPress
{
    /// <summary>
    /// Holds the assembly name of the running application.
    /// </summary>
    public interface IVisuPressApplication
    {
        string VisuPressAssemblyName {get; set;}
    }
}
