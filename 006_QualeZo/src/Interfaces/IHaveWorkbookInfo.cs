/*
 * Exposes the identifier of a workbook as a read-only string.
 */
namespace QualeZo.Interfaces
{
    public interface IHaveWorkbookInfo
    {
        public string WorkbookId { get; }

    }
}
