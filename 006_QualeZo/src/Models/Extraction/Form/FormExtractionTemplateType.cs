namespace QualeZo.Models.Extraction.Form
{
    /// <summary>
    /// None sorts last and is not the default value; IxdeLia is value 0.
    /// </summary>
    public enum FormExtractionTemplateType
    {
        IxdeLia,
        Company,
        User,
        None
    }
}
