/*
 * Lists the invoice fields extraction can report, each tied by a Description attribute to its
 * display label. Reading that attribute turns a value such as VendorTaxId into "Vendor Tax ID",
 * and CustomerId into "Customer ID".
 */
using System.ComponentModel;

namespace QualeZo.Models
{
    public enum InvoiceExtractionKey
    {
        /// <summary>
        /// Values count up from zero in declaration order, so InvoiceId is 0, VendorTaxId is 13 and
        /// ServiceEndDate is 27. Inserting a member partway down the list changes the number of
        /// every member after it.
        /// </summary>
        [Description("Invoice ID")]
        InvoiceId,
        [Description("Invoice Date")]
        InvoiceDate,
        [Description("Total Tax")]
        TotalTax,
        [Description("Sub Total")]
        SubTotal,
        [Description("Invoice Total")]
        InvoiceTotal,
        [Description("Amount Due")]
        AmountDue,
        [Description("Vendor Name")]
        VendorName,
        [Description("Vendor Address")]
        VendorAddress,
        /// <summary>
        /// Most address keys have a matching Recipient key placed directly after them, for example
        /// VendorAddress followed by VendorAddressRecipient.
        /// </summary>
        [Description("Vendor Address Recipient")]
        VendorAddressRecipient,
        [Description("Customer Address")]
        CustomerAddress,
        [Description("Customer Address Recipient")]
        CustomerAddressRecipient,
        [Description("Customer ID")]
        CustomerId,
        [Description("Purchase Order")]
        PurchaseOrder,
        [Description("Vendor Tax ID")]
        VendorTaxId,
        [Description("Customer Tax ID")]
        CustomerTaxId,
        [Description("Previous Unpaid Balance")]
        PreviousUnpaidBalance,
        [Description("Due Date")]
        DueDate,
        [Description("Payment Term")]
        PaymentTerm,
        [Description("Billing Address")]
        BillingAddress,
        [Description("Billing Address Recipient")]
        BillingAddressRecipient,
        [Description("Shipping Address")]
        ShippingAddress,
        [Description("Shipping Address Recipient")]
        ShippingAddressRecipient,
        [Description("Remittance Address")]
        RemittanceAddress,
        [Description("Remittance Address Recipient")]
        RemittanceAddressRecipient,
        [Description("Service Address")]
        ServiceAddress,
        [Description("Service Address Recipient")]
        ServiceAddressRecipient,
        [Description("Service Start Date")]
        ServiceStartDate,
        [Description("Service End Date")]
        ServiceEndDate,
    }
}
