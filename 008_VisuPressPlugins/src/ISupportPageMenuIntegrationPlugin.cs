/*
 * Exposes one StackPanel per command menu section: page, visualisation, live marker, remark and
 * analyse.
 */
using System.Windows.Controls;

namespace VisuPressPlugins
{
    public interface ISupportPageMenuIntegrationPlugin
    {
        StackPanel PageCommandMenuElement { get; }
        StackPanel VisualisationCommandMenuElement { get; }
        StackPanel LiveMarkerCommandMenuElement { get; }
        StackPanel RemarkCommandMenuElement { get; }
        StackPanel AnalyseCommandMenuElement { get; }
    }
}
