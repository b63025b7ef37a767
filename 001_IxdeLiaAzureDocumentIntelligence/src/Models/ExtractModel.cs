namespace IxdeLia.AzureDocumentIntelligence.Models
{
    /// <summary>
    ///  Extraction models used by the Azure document intelligence service that can be supplied by user to the request.
    /// </summary>
    public enum ExtractModel
    {
        /// <summary>
        /// None carries no StringValue, so GetStringValue cannot be called on it.
        /// </summary>
        None,

        [StringValue("prebuilt-read")]
        Read,

        /// <summary>
        /// Text with tables and selection marks.
        /// </summary>
        [StringValue("prebuilt-layout")]
        Layout,

        [StringValue("prebuilt-document")]
        Document,

        /// <summary>
        /// description: Extract key text from invoices.
        /// </summary>
        [System.ComponentModel.Description("Invoices")]
        [StringValue("prebuilt-invoice")]
        Invoice,

        /// <summary>
        /// description: Extract key text from sales receipts.
        /// </summary>
        [System.ComponentModel.Description("Receipts")]
        [StringValue("prebuilt-receipt")]
        Receipt,

        /// <summary>
        /// description: Extract text from business cards.
        /// </summary>
        [System.ComponentModel.Description("Business cards")]
        [StringValue("prebuilt-businessCard")]
        BusinessCard,

        /// <summary>
        /// description: Extract key information from passports and ID cards.
        /// </summary>
        [System.ComponentModel.Description("Identity documents")]
        [StringValue("prebuilt-idDocument")]
        IdentityDocument,

        /// <summary>
        /// description: Analyze US health insurance cards.
        /// </summary>
        [System.ComponentModel.Description("US Health insurance cards")]
        [StringValue("prebuilt-healthInsuranceCard.us")]
        HealthInsuranceCardUs,

        /// <summary>
        /// description: Analyze US tax forms.
        /// </summary>
        [System.ComponentModel.Description("US Tax W-2")]
        [StringValue("prebuilt-tax.us.w2")]
        UsTaxW2,

        /// <summary>
        /// description: Analyze US tax forms.
        /// </summary>
        [System.ComponentModel.Description("US Tax 1098")]
        [StringValue("prebuilt-tax.us.1098")]
        UsTax1098,

        /// <summary>
        /// description: Analyze US tax forms.
        /// </summary>
        [System.ComponentModel.Description("US Tax 1098-E")]
        [StringValue("prebuilt-tax.us.1098E")]
        UsTax1098E,

        /// <summary>
        /// description: Analyze US tax forms.
        /// </summary>
        [System.ComponentModel.Description("US Tax 1098-T")]
        [StringValue("prebuilt-tax.us.1098T")]
        UsTax1098T,

        /// <summary>
        /// description: Extract key information from contracts.
        /// </summary>
        [System.ComponentModel.Description("Contracts")]
        [StringValue("prebuilt-contract")]
        Contract,

        /// <summary>
        /// description: General documents model - Reads mostly plain documents with recognizable entities.
        /// </summary>
        [System.ComponentModel.Description("General documents")]
        [StringValue("prebuilt-document")]
        PrebuiltDocument,

        /// <summary>
        /// description: Extract key information from purchase orders.
        /// </summary>
        [System.ComponentModel.Description("Purchase orders")]
        [StringValue("prebuilt-purchaseOrder")]
        PurchaseOrder,

        /// <summary>
        /// description: Extract key information from US bank statements.
        /// </summary>
        [System.ComponentModel.Description("Bank statements")]
        [StringValue("prebuilt-bankStatement.us")]
        BankStatement,

        /// <summary>
        /// description: Extract key information from US pay stubs.
        /// </summary>
        [System.ComponentModel.Description("Pay stubs")]
        [StringValue("prebuilt-payStub.us")]
        PayStub,

        /// <summary>
        /// description: Extract key information from US bank checks.
        /// </summary>
        [System.ComponentModel.Description("Checks")]
        [StringValue("prebuilt-check.us")]
        Check,
    }
}
