namespace QualeZo.Services.Api.Models.DocuMine.Enums
{
    /// <summary>
    /// Repeats the insight progress states and adds WorksheetGenerated as value 4.
    /// </summary>
    public enum DocuMineResultStatus
    {
            NotStarted = 0,
            InProgress = 1,
            Finished = 2,
            Failed = 3,
            WorksheetGenerated = 4
    }
}
