/*
 * Kinds of index; Amount shares Decimal's value, so the two compare equal.
 */
namespace IxdeLia.Index.Processor.Models
{
    public enum IndexType
    {
        None,
        String,
        Date,
        Decimal,
        Amount = Decimal,
        Iban,
        FileName,
        Percentage
    }
}
