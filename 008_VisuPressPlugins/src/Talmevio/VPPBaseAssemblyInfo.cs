namespace Talmevio
{

    // internal reason: Only for local assembly internal use (see: shared projects)
    // static reason:   Should not be instantiate because of only uses const values
    internal static class VPPBaseAssemblyInfo
    {
        internal const string AssemblyFileVersion = "1.0.13.1";

        internal const string AssemblyTitle = "VisuPressPluginBase";
        internal const string AssemblyDescription = "VisuPressPluginBase - Module";
        internal const string AssemblyCompany = "Talmevio Technologies GmbH";
        internal const string AssemblyProduct = "VisuPressPluginBase - Library";
        internal const string AssemblyCopyright = "Copyright ©  2026";
    }
}
