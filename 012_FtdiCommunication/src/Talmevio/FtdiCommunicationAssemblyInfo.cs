#pragma warning disable 1591 //no xml commentary required

namespace Talmevio
{
    static internal class FtdiCommunicationAssemblyInfo
    {
        internal const string AssemblyFileVersion = "2.2.11.1";
        internal const string AssemblyTitle = "FtdiCommunication";
        internal const string AssemblyDescription = "FtdiCommunication - Module";
        internal const string AssemblyCompany = "Talmevio Technologies GmbH";
        internal const string AssemblyProduct = "FtdiCommunication - Library";
        internal const string AssemblyCopyright = "Copyright ©  2026";
        internal const string VisuPressHumanAssemblyName = "VisuPress - Human";
        internal const string VisuPressSportSkiAssemblyName = "VisuPress - Sport - Ski";
        internal const string VisuPressSeatMatAssemblyName = "VisuPress - SeatMat";
        internal const string VisuPressCattleAssemblyName = "VisuPress - Cattle";
    }
}
