/*
 * Accumulator filled by SafeEnumerateFiles; the sets keep each failing directory once, and the
 * flag marks a search cut off at the directory cap.
 */
using System.Collections.Generic;

namespace IxdeLia.WorkbookScanner.Models.Helpers
{
    public class SafeEnumerateFilesResult
    {
        public List<string> Files { get; set; } = new List<string>();
        public HashSet<string> UnauthorizedAccessDirectories { get; set; } = new HashSet<string>();
        public HashSet<string> InaccessibleDirectories { get; set; } = new HashSet<string>();
        public bool MaxDirectoryCountReached { get; set; }
    }
}
