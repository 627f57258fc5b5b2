/*
 * Orders tags by the ordinal value of their first character, then by length when those characters
 * are equal; the rest of each tag is never compared.
 */
using System;
using System.Collections.Generic;

namespace Helpers
{
    public class TagSortComparer : IComparer<string>
    {
        public int Compare(string tag1, string tag2)
        {
            // compare first character
            if (tag1[0] == tag2[0])
            {
                // compare length
                return tag1.Length.CompareTo(tag2.Length);
            }
            return tag1[0].CompareTo(tag2[0]);
        }
    }
}
