/*
 * Revert-migration options; None is the first member and so the default value.
 */
namespace CylaNix.UI.RevertMigration
{
    public enum RevertMigrationType
    {
        None,
        RestoreLegacyXml,
        RestoreFailedMigration,
    }
}
