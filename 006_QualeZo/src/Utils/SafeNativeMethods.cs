/*
 * Exposes the Windows StrCmpLogicalW call, which compares strings treating digit runs as numbers
 * and returns a negative, zero or positive result.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace QualeZo.Utils {
  [SuppressUnmanagedCodeSecurity]
  static class SafeNativeMethods {
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    public static extern int StrCmpLogicalW(string psz1, string psz2);
  }
}
