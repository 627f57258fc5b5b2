namespace Talmevio
{
  internal static class MeasuringComponentsAssemblyInfo
  {
    internal const string AssemblyFileVersion    = "1.7.5.0";

    internal const string AssemblyTitle          = "MeasuringComponents";
    internal const string AssemblyDescription    = "MeasuringComponents - Module";
    internal const string AssemblyCompany        = "Talmevio Technologies GmbH";
    internal const string AssemblyProduct        = "MeasuringComponents - Library";
    internal const string AssemblyCopyright      = "Copyright ©  2026";

    internal const string DorroRixHumanAssemblyName    = "DorroRix - Human";
    internal const string DorroRixSportSkiAssemblyName = "DorroRix - Sport - Ski";
    internal const string DorroRixSeatMatAssemblyName  = "DorroRix - SeatMat";
    internal const string DorroRixCattleAssemblyName   = "DorroRix - Cattle";
  }
}
