/*
 * Compares plain strings in natural order by passing them straight to the StrCmpLogicalW wrapper.
 */
namespace QualeZo.Utils
{
    using System.Collections.Generic;

    public sealed class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string a, string b)
        {
           return SafeNativeMethods.StrCmpLogicalW(a, b);
        }
    }
}
