/*
 * Builds a Mapster rule that turns a domain AnswerSnip into its AnswerSnipDao form. It copies the
 * page coordinates, run indices and AI fields unchanged and renames the identity and name members.
 * It is the reverse of AnswerSnipMapster, which maps the same fields back and adds a file name.
 */
using IxdeLia.Domain.Models.Snips;
using QualeZo.Models.Snips;
using Mapster;

namespace QualeZo.Mapping.Snips;

public static class AnswerSnipDaoMapster
{
    /// <summary>
    /// NewConfig clears any earlier rule for this type pair, so each call rebuilds it from scratch.
    /// MapToConstructor(true) makes Mapster build the Dao through its constructor, matching
    /// parameters to the mapped members, so Guid feeds Id and SnipName feeds Name.
    /// </summary>
    public static TypeAdapterConfig GetMappingConfig()
        => TypeAdapterConfig<AnswerSnip, AnswerSnipDao>.NewConfig()
            .MapToConstructor(true)
            .Map(destination => destination.Id, source => source.Guid)
            .Map(destination => destination.DocumentId, source => source.DocumentId)
            .Map(destination => destination.Name, source => source.SnipName)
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
