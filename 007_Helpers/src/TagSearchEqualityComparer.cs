/*
 * Decides whether two tag strings match for searching. Two nulls match, and a single null never
 * does. When both tags start with '#', a case-insensitive prefix in either direction counts as a
 * match. Unless startsWithOnly was set, the leading '#' characters are then stripped and a
 * case-insensitive substring in either direction also matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Helpers
{
    public class TagSearchEqualityComparer : IEqualityComparer<string>
    {
        private bool m_bStartsWithOnly = false;

        public TagSearchEqualityComparer(bool startsWithOnly = false)
        {
            m_bStartsWithOnly = startsWithOnly;
        }

        public bool Equals(string tag1, string tag2)
        {
            if (tag1 == null && tag2 == null)
                return true;
            else if (tag1 == null || tag2 == null)
                return false;
            else
            {
                // "#a" === "#ab"
                // "#ab" === "#a"
                // "#ab" === "#abc"
                // "#abc" === "#ab"
                if (tag1.StartsWith("#") && tag2.StartsWith("#"))
                {
                    if (tag1.ToLower().StartsWith(tag2.ToLower()))
                    {
                        return true;
                    }
                    if (tag2.ToLower().StartsWith(tag1.ToLower()))
                    {
                        return true;
                    }
                }

                // With startsWithOnly set, tags that do not both start with '#' never match, so
                // "ab" against "ab" returns false.
                if(m_bStartsWithOnly)
                    return false;

                // search in the string just to make sure
                string t1 = tag1.TrimStart('#');
                string t2 = tag2.TrimStart('#');

                // For example, "#photo" against "myphoto" becomes "photo" and "myphoto", and the
                // second check below finds the match.
                if (t1.ToLower().Contains(t2.ToLower()))
                {
                    return true;
                }

                if (t2.ToLower().Contains(t1.ToLower()))
                {
                    return true;
                }

                return false;
            }
        }

        public int GetHashCode(string s)
        {
            return s.GetHashCode();
        }
    }
}
