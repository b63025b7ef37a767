/*
 * Enumerates six value kinds in document matching: amount, date, text, IBAN, filename and general.
 */
namespace QualeZo.DocumentMatching
{
    public enum DataType
    {
        Amount,
        Date,
        Text,
        IBAN,
        Filename,
        General,
    }
}
