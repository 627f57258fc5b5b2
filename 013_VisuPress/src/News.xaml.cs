using System;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// News about VisuPress: the page the settings' news address names.
    /// </summary>
    public partial class News : VisuPressPageBase
    {
        public News()
        {
            VisuPressPageType = VisuPressPageType.News;
            InitializeComponent();
            if (Uri.TryCreate(VPResX.Settings.Default.NewsPageAddress, UriKind.Absolute, out Uri newsAddress))
            {
                NewsWebBrowser.Navigate(newsAddress);
            }
        }
    }
}
