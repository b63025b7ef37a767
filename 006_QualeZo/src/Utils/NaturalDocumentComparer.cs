/*
 * Orders documents by file name through the StrCmpLogicalW wrapper, the Windows natural ordering
 * in which "file2" comes before "file10".
 */
using System.Collections.Generic;
using QualeZo.Models;

namespace QualeZo.Utils
{
    public sealed class NaturalDocumentComparer: IComparer<Document>
    { 
        public int Compare(Document a, Document b)
        {
            return SafeNativeMethods.StrCmpLogicalW(a.FileName, b.FileName);
        }
    }
}
