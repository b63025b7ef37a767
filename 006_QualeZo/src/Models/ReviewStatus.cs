/*
 * Lists the statuses that a tickmark or suggestion can carry. The enum is backed by int, with None
 * as 0 and each later member one higher, so Red is 20 and Yellow is 27.
 */
namespace QualeZo.Models
{
    public enum ReviewStatus : int
    {
        None,
        Accepted,
        Declined,
        Comment,
        Blue,
        Difference,
        Draft,
        Hidden,
        Immaterial,
        Inconsistent,
        Issue,
        Locked,
        MatchOverride,
        NoAction,
        NotAvailable,
        NotReviewed,
        Omitted,
        Open,
        Origin,
        PassedAsManualTest,
        Red,
        Reply,
        Stamped,
        Suggestion,
        Tickmark,
        UND,
        Unprocessed,
        Yellow
    }
}
