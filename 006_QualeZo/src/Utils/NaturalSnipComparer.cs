/*
 * Orders snips naturally by file name through StrCmpLogicalW. Snips from the same file are ordered
 * by ascending page number.
 */
using System.Collections.Generic;
using QualeZo.Models;

namespace QualeZo.Utils
{
    public sealed class NaturalSnipComparer : IComparer<Snip>
    {
        public int Compare(Snip a, Snip b)
        {
            var fileName =  SafeNativeMethods.StrCmpLogicalW(a.FileName, b.FileName);
            return fileName == 0 ? a.PageNumber.CompareTo(b.PageNumber) : fileName;
        }
    }
}
