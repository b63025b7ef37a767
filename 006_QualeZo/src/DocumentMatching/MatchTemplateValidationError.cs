/*
 * Lists the outcomes a match template validation can report. None comes first and so is the enum's
 * zero default.
 */
namespace QualeZo.DocumentMatching
{
    public enum MatchTemplateValidationError
    {
        None,
        MissingParameters,
        NoInputs,
        NoOutputs,
        MissingInput,
        DuplicateInputs,
        DuplicateOutputs,
        InputOutputOverlap,
        InputWithoutContent,
        EmptyOutputDocumentGroupFound,
        NoOutputValuesForGroup,
        NoOutputForInput,
    }
}
