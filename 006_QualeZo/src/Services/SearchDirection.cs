namespace QualeZo.Services
{
    /// <summary>
    /// Gives a vertical search direction, with UP as zero.
    /// </summary>
    public enum SearchDirection
    {
        UP,
        DOWN
    }
}
