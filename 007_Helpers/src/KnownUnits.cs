using System.Collections.Generic;
using System.Linq;

namespace Helpers
{
    /// <summary>
    /// Holds the unit strings for this display; FindAndRemoveUnits strips trailing characters
    /// without checking against this list.
    /// </summary>
    public static class KnownUnits
    {
        /// <summary>
        /// Permitted units
        /// </summary>
        public static List<string> List = new List<string>
        {
            "°",
            "min",
            "s",
            "ms",
            "°/s",
            "°/s²",
            "%",
            "rpm",
            "Nm",
            "Nm²",
            "Hz",
            "x",
            "N/cm²",
            "°C"
        };

        /// <summary>
        /// Takes a string and cuts the units from the end of the string.
        /// For simplicity, it takes all non-numerical characters as possible units
        /// </summary>
        /// <param name="stringInput">The input string, e.g. "13°" or "1001.0£º"</param>
        /// <returns>Returns the (hopefully) unit-less string</returns>
        public static string FindAndRemoveUnits(string stringInput)
        {
            // On null or any exception the input comes back unchanged, and null stays null.
            string stringReturn = stringInput; // by default simply return the inputstring...

            try
            {
                // The reversed copy puts the last character at index 0, so an index here counts
                // characters from the end of the string.
                char[] stringInputAsCharArray = stringInput.Reverse().ToArray(); // cursor reading the numerical part begins from the last character
                // Staying at -1 means every character is numeric, and the increment below then
                // cuts nothing.
                int indexOfFirstNonUnitChar = -1;

                // The loop runs over every character and keeps the last match, which is the
                // non-numeric character nearest the start of the string.
                for (int ii = 0; ii < stringInputAsCharArray.Length; ii++) // find the last non numerical character of the string
                {
                    char cc = stringInputAsCharArray[ii]; // analyze what we have here
                    // Digits, ',', '.', '-' and '+' count as number characters; anything else,
                    // spaces included, counts as unit.
                    if (!char.IsNumber(cc) &&
                        cc != ',' && cc != '.' && // yes, assume comma or point, not knowing any internationalization config
                        cc != '-' && cc != '+') // also mandatory for signed and unsigned numbers
                        indexOfFirstNonUnitChar = ii; // this is the index of the (last) non numerical char
                }

                // Turns the index into a count of characters to cut from the end. Example: "13°"
                // reversed is "°31", the match is at 0, so the count is 1 and the result is "13".
                indexOfFirstNonUnitChar++; // we found the index of the last non-number character, but we need the begin of the unit-part -> the next character...

                // cut unit
                string strUnitPart = stringInput.Substring(stringInput.Length - indexOfFirstNonUnitChar); // we found the begin of (supposed) unit/s, so take them from the end
                // A character before the digits widens the cut to cover the digits as well.
                // Example: "x12" leaves an empty string.
                if (strUnitPart.Length > 0)
                    stringReturn = stringReturn.Remove(stringReturn.Length - strUnitPart.Length); // remove as many unit chars as found

            }
            catch
            {
            }

            return stringReturn; // output the cleaned number as string
        }
    }
}
