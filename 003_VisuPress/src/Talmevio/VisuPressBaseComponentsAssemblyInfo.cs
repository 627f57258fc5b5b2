using System.Reflection;
using System.Runtime.CompilerServices;

namespace Talmevio
{
    internal static class VisuPressBaseComponentsAssemblyInfo
    {
        internal const string AssemblyFileVersion = "1.2.11.0"; // msbuild:version
        internal const string AssemblyTitle = "VisuPressBaseComponents"; // msbuild:assemblyTitle
        internal const string AssemblyDescription = "VisuPressBaseComponents - Module"; // msbuild:assemblyDescription
        internal const string AssemblyCompany = "Talmevio Technologies GmbH"; // msbuild:assemblyCompany
        internal const string AssemblyProduct = "VisuPressBaseComponents - Library"; // msbuild:assemblyProduct
        internal const string AssemblyCopyright = "Copyright ©  2026"; // msbuild:assemblyCopyright
    }
}
