/*
 * Lists review kinds. Only three have Description labels, so reading the attribute shows
 * PreviousYearConsistency as "Prior Year Consistency", while the other members carry no label.
 */
using System.ComponentModel;

namespace QualeZo.Models
{
    public enum ReviewType
    {
        None,
        All,
        [Description("Mathematical Accuracy")]
        MathematicalAccuracy,
        [Description("Internal Consistency")]
        InternalConsistency,
        [Description("Prior Year Consistency")]
        PreviousYearConsistency,
        BalanceSheet,
        CashFlowStatement,
        Comment,
        CrossAdd,
        IncomeStatement,
        Reference,
        SKIP,
        SingleRule,
        Stamp,
        Subtotal,
        Suggestion,
        VersionCompare
    }
}
