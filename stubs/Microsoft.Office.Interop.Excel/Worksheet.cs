// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program and its interop is not served.
// Only the type that 015 names is here; 015 calls none of its members.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An Excel worksheet as the host hands it in.
    /// </summary>
    public interface Worksheet
    {
    }
}
