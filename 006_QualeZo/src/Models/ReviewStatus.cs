namespace QualeZo.Models
{
    /// <summary>
    /// Values are ints; None is 0 and is the default.
    /// </summary>
    public enum ReviewStatus : int
    {
        None,
        Accepted,
        Declined,
        Comment,
        Acceptable,
        Approved,
        Blue,
        Checked,
        Correct,
        Cross,
        Difference,
        Draft,
        Exception,
        Failed,
        Finding,
        Hidden,
        Immaterial,
        Inconsistent,
        Incorrect,
        Info,
        Issue,
        Locked,
        MatchOverride,
        NoAction,
        NotAvailable,
        NotReviewed,
        Omitted,
        Open,
        Origin,
        Passed,
        PassedAsManualTest,
        Red,
        Reply,
        Resolved,
        Stamped,
        Suggestion,
        Tick,
        Tickmark,
        UND,
        Unchecked,
        Unprocessed,
        Yellow
    }
}
