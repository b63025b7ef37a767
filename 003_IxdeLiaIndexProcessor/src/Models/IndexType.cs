namespace IxdeLia.Index.Processor.Models
{
    public enum IndexType
    {
        None,
        String,
        Date,
        Decimal,
        Iban,
        FileName,
        Percentage
    }
}
