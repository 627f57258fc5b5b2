using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

namespace Talmevio
{
    internal static class HelpersAssemblyInfo
    {
        internal const string AssemblyFileVersion = "1.2.23.1";

        /// <summary>
        /// Assembly title
        /// </summary>
        internal const string AssemblyTitle = "Helpers";

        /// <summary>
        /// Assembly description
        /// </summary>
        internal const string AssemblyDescription =  AssemblyTitle + " - Module";

        /// <summary>
        /// Assembly company
        /// </summary>
        internal const string AssemblyCompany = "Talmevio Technologies GmbH";

        /// <summary>
        /// Assembly product
        /// </summary>
        internal const string AssemblyProduct = AssemblyTitle + " - Library";

        /// <summary>
        /// Assembly copyright
        /// </summary>
        internal const string AssemblyCopyright = "Copyright ©  2026";
    }
}
