/*
 * Common base giving every detected statement a first and a second page number.
 */
namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public abstract class Statement
    {
        public int PageNumber { get; set; }
        public int SecondPageNumber { get; set; }
    }
}
