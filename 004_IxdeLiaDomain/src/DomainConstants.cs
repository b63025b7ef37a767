/*
 * Defines the entity names of the data sheets and builds from them the names of the hidden storage
 * sheets. Each hidden name is the prefix, then the entity name, then the suffix, so SNIP becomes
 * DS_INTERNAL_SNIP_STORAGE.
 */
using System.Collections.Generic;

namespace IxdeLia.Domain
{
    public class DomainConstants
    {
        // DataSheet
        public const string SnipDataSheetEntityName = "SNIP";
        public const string SettingsDataSheetEntityName = "SETTINGS";
        public const string DocumentGroupDataSheetEntityName = "DOCGROUP";
        public const string DocumentDataSheetEntityName = "DOCUMENT";

        public const string IxdeLiaHiddenSheetPrefix = "DS_INTERNAL_";
        public const string IxdeLiaHiddenSheetSuffix = "_STORAGE";

        /// <summary>
        /// Builds a new list on every read, so a caller that changes it affects no other caller.
        /// The order is settings, document group, document, snip, which is not the order the entity
        /// constants are declared in.
        /// </summary>
        public static List<string> IxdeLiaHiddenSheetNames
        {
            get => new List<string>
            {
                $"{IxdeLiaHiddenSheetPrefix}{SettingsDataSheetEntityName}{IxdeLiaHiddenSheetSuffix}",
                $"{IxdeLiaHiddenSheetPrefix}{DocumentGroupDataSheetEntityName}{IxdeLiaHiddenSheetSuffix}",
                $"{IxdeLiaHiddenSheetPrefix}{DocumentDataSheetEntityName}{IxdeLiaHiddenSheetSuffix}",
                $"{IxdeLiaHiddenSheetPrefix}{SnipDataSheetEntityName}{IxdeLiaHiddenSheetSuffix}"
            };
        }
    }
}
