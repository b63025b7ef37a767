/*
 * Declares the handler signature for tickmark group changes, which passes TickmarksChangedArgs.
 */
namespace QualeZo.Models.FinancialStatements.ReviewItems
{
    public delegate void GroupTickmarksChangedHandler(object sender, TickmarksChangedArgs args);
}
