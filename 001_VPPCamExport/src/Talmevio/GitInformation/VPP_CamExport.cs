/*
 * Holds build identity constants and loads XAML resource dictionaries from this assembly's
 * build-specific folder. Both loading methods build a pack URI from the running assembly's name
 * and the given file name. They then load a ResourceDictionary from it and merge it into either
 * the application-wide resources or one element's resources. Any exception is logged and
 * swallowed, so callers see no error and the resources are simply absent.
 */
using System;
using System.Reflection;
using System.Windows;
using VisuPress.Logging;

namespace Talmevio.GitInformation
{
    internal class VPP_CamExportGitInfo
    {
        public const string BuildHashShort = "2119AAE";
        public const string BuildDescription = "1.1.4.0-1-g2119aae";

        public VPP_CamExportGitInfo()
        {
        }
    }
}

namespace VPP_CamExport
{
  public static class BuildVariant
  {
    public const string ResXNamespace = "VPP_CamExport.VisuPressResX.Talmevio_Build.";
    public const string PackInfoFormatString = "pack://application:,,,/{0};component/VisuPressResX/Talmevio%20Build/{1}";
    public const string ResourceFolder = "VisuPressResX/Talmevio Build/Resources/";
    public const string SpecificFolder = "VisuPressResX/Talmevio Build/";

    /// <summary>
    /// Fixed flags selecting this build variant; exactly one of the two is true.
    /// </summary>
    public static bool IsTalmevioBuild => true;

    public static bool IsOSVBuild => false;

    public static void AddResourceDictionaryToAppResources(string resourceDictFilename)
    {
      try
      {
        string name = Assembly.GetExecutingAssembly().GetName().Name;
        Uri source = new Uri(string.Format("pack://application:,,,/{0};component/VisuPressResX/Talmevio%20Build/{1}", (object) name, (object) resourceDictFilename), UriKind.Absolute);
        ResourceDictionary resourceDictionary = new ResourceDictionary() { Source = source };
        // If Application.Current is null, the resulting exception is caught and logged.
        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
      }
      catch (Exception ex)
      {
        Logger.LogException("AddResourceDictionarySource() failed!", ex);
      }
    }

    public static void AddResourceDictionaryToFrameworkElementResources(FrameworkElement uiElement, string resourceDictFilename)
    {
      try
      {
        string name = Assembly.GetExecutingAssembly().GetName().Name;
        Uri source = new Uri(string.Format("pack://application:,,,/{0};component/VisuPressResX/Talmevio%20Build/{1}", (object) name, (object) resourceDictFilename), UriKind.Absolute);
        ResourceDictionary resourceDictionary = new ResourceDictionary() { Source = source };
        // A null uiElement also ends in a caught, logged exception.
        uiElement.Resources.MergedDictionaries.Add(resourceDictionary);
      }
      catch (Exception ex)
      {
        Logger.LogException("AddResourceDictionarySource() failed!", ex);
      }
    }
  }
}
