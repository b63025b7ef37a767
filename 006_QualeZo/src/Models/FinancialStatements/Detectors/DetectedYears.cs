/*
 * Pairs a detected current year with its previous year.
 */
namespace QualeZo.Models.FinancialStatements.Detectors
{
    public class DetectedYears
    {
        public int CurrentYear { get; set; }
        public int PreviousYear { get; set; }
    }
}
