/*
 * Lists the receipt fields extraction can report, each carrying its display label in a Description
 * attribute.
 */
using System.ComponentModel;

namespace QualeZo.Models
{
    public enum ReceiptExtractionKey
    {
        /// <summary>
        /// Values run from 0 for Total to 8 for Tip in declaration order, so reordering the members
        /// changes their numbers.
        /// </summary>
        [Description("Total")]
        Total,
        [Description("Subtotal")]
        Subtotal,
        [Description("Total Tax")]
        TotalTax,
        [Description("Merchant Name")]
        MerchantName,
        [Description("Merchant Phone Number")]
        MerchantPhoneNumber,
        [Description("Merchant Address")]
        MerchantAddress,
        [Description("Transaction Date")]
        TransactionDate,
        [Description("Transaction Time")]
        TransactionTime,
        [Description("Tip")]
        Tip
    }
}
