/*
 * Enumerations for snip approval state, snip and markup kinds, document operations, retention,
 * setting value kinds, storage, table separators and web extension messages and status. Where no
 * explicit value is given, members number from 0 in order, so reordering them changes any stored
 * integers.
 */
namespace IxdeLia.Domain.Enums
{
    public enum AISnipState
    {
        Pending,
        Approved,
        Rejected,
        NoAnswer
    }

    public enum DocuMineRunMode
    {
        DocuMine,
        DocuMineCommandBar
    }

    public enum MarkupSnipType
    {
        None,
        Text,
        Arrow,
        Check,
        Cross,
    }

    public enum OperationType
    {
        Unknown,
        Create,
        Update,
        Delete
    }
    public enum RetentionType
    {
        NotSet,
        Unknown,
        Permanent,
        Temporary,
        Mixed,
    }

    public enum SettingType
    {
        Boolean,
        String,
        Decimal,
        Int,
        DateTime,

    }

    public enum SnipType
    {
        Unknown,
        Comment,
        Exception,
        Redaction,
        Sum,
        Table,
        Text,
        Validation,
        Search,
        Markup,
        Answer
    }

    public enum StorageType
    {
        Unknown,
        CustomXml,
        FileSystem,
    }

    /// <summary>
    /// Column is 0 and Row 1, as stored; Unknown has a value of its own.
    /// </summary>
    public enum TableSeparatorType
    {
        /// <summary>
        /// A default or uninitialised TableSeparatorType is Column (0), not Unknown, so a missing
        /// value is not told apart from a column.
        /// </summary>
        Unknown = -1,
        Column = 0,
        Row,
    }

    public enum WebExtensionMessageType
    {
        Unknown,
        Ping,
        PingOk,
        ProcessWebSnip,
        ProcessingConfirmation,
        Failure,
        SyncOff_NoDocumentViewer,
        CheckForPendingWebSnips,
        PendingWebSnipsStatus
    }

    /// <summary>
    /// Newtonsoft serialises WebSnipStatusType as member names such as "Success" rather than
    /// integers, so renaming a member changes the JSON but reordering does not.
    /// </summary>
    [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum WebSnipStatusType
    {
        Success,
        Pending,
        Error,
        Processing
    }
}
