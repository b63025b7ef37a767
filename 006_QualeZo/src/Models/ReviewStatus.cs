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
        Comment
    }
}
