/*
 * Names used in serialized data. Several must equal attribute values in the legacy classes.
 * XMLRootNamespace equals the root namespace of LegacyIxdeLiaDao, and the guid attribute and the
 * snip, comment and redaction tag names equal the names on the legacy snip classes. The workbookId
 * and ixdeLiaSheetDeleted names equal LegacyIxdeLiaDao's attributes, so changing only one side
 * stops stored data from matching.
 */
namespace IxdeLia.Domain
{
    public class SerializationConstants
    {
        public const string XMLRootNamespace = "http://ixdelia";
        public const string XMLRootNamespaceLegacy = "http://ixdelialegacy";
        public const string XMLFilesNamespace = "http://ixdeliafiles";
        public const string EmbedDocumentsInWorkbookSettingSerializedName = "embed-documents";
        public const string EnableTableSnipSuggestionsSettingSerializedName = "table-snip-suggestions";
        public const string WorkbookIdSettingSerializedName = "workbookId";
        public const string IxdeLiaSheetDeletedSerializedName = "ixdeLiaSheetDeleted";
        public const string PRIBEVIOMigratedProjectId = "migratedPribevioProjectId";
        public const string PRIBEVIOMigratedProjectPath = "migratedPribevioProjectPath";
        public const string ApplyRetentionToFutureDocumentsSerializedName = "applyRetentionToFutureDocuments";
        public const string DocumentRetentionTypeSerializedName = "documentRetentionType";
        public const string DocumentRetentionDateSerializedName = "documentRetentionDate";

        public const string XMLAttributeGuid = "guid";
        public const string XMLSnipTagName = "snip";
        public const string XMLCommentSnipTagName = "comment";
        public const string XMLRedactionSnipTagName = "redaction";
    }
}
