/*
 * Builds a Mapster rule that turns a stored AnswerSnipDao back into a domain AnswerSnip. It undoes
 * the renames made by AnswerSnipDaoMapster (Id to Guid, Name to SnipName) and copies the
 * coordinates, run indices and AI fields unchanged.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models.Snips;
using Mapster;

namespace QualeZo.Mapping.Snips;

public static class AnswerSnipMapster
{
    /// <summary>
    /// FileName is not read from the source: the lambda captures the fileName argument, so every
    /// snip mapped with this rule gets that same name. The rule sits on Mapster's global settings,
    /// and NewConfig replaces any earlier one, so the name from the latest call is the one used.
    /// </summary>
    public static TypeAdapterConfig GetMappingConfig(string fileName)
        => TypeAdapterConfig<AnswerSnipDao, AnswerSnip>.NewConfig()
            .MapToConstructor(true)
            .Map(destination => destination.Guid, source => source.Id)
            .Map(destination => destination.DocumentId, source => source.DocumentId)
            .Map(destination => destination.SnipName, source => source.Name)
            .Map(destination => destination.FileName, source => fileName)
            .Map(destination => destination.PageNumber, source => source.PageNumber)
            .Map(destination => destination.X1, source => source.X1)
            .Map(destination => destination.X2, source => source.X2)
            .Map(destination => destination.Y1, source => source.Y1)
            .Map(destination => destination.Y2, source => source.Y2)
            .Map(destination => destination.DocuMineRunId, source => source.DocuMineRunId)
            .Map(destination => destination.DocuMineRunDocumentIndex, source => source.DocuMineRunDocumentIndex)
            .Map(destination => destination.DocuMineRunQuestionIndex, source => source.DocuMineRunQuestionIndex)
            .Map(destination => destination.AiInsightId, source => source.AiInsightId)
            .Map(destination => destination.AiAnswer, source => source.AiAnswer)
            .Map(destination => destination.AiReferenceText, source => source.AiReferenceText)
            .Map(destination => destination.AiQuestion, source => source.AiQuestion)
            .Map(destination => destination.AiExplanation, source => source.AiExplanation)
            .Map(destination => destination.AiSnipState, source => source.AiSnipState)
            .Map(destination => destination.AiMode, source => source.AiMode)
            .Config;
}
