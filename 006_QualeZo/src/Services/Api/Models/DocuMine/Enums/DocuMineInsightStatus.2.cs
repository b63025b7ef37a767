namespace QualeZo.Services.Api.Models.DocuMine.Enums
{
    /// <summary>
    /// Gives insight progress states, with explicit values from 0 to 3.
    /// </summary>
    public enum DocuMineInsightStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Finished = 2,
        Failed = 3
    }
}
