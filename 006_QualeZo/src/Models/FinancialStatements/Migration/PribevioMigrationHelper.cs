/*
 * Rebuilds a ReviewSnip from a snip XML element whose corners are stored as x1, y1, x2 and y2
 * attributes, taking the document guid and file name from the given document. The guid, the page
 * number and each coordinate go through a lenient parser. On failure that parser logs a warning
 * and falls back to the type's default (Guid.Empty, 0 or 0f) instead of throwing, so a damaged
 * element still yields a snip.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Models.Documents;

namespace QualeZo.Models.FinancialStatements.Migration
{
    /// <summary>
    /// Helper to deserialize PRIBEVIO review snips.
    /// </summary>
    public static class PribevioMigrationHelper
    {
        /// <summary>
        /// Attribute names used to read PRIBEVIO snip coordinates from XML.
        /// </summary>
        [XMLAttr]
        private const string XMLAttributeSnipName = "name";
        [XMLAttr]
        private const string XMLAttributeSnipPageNumber = "pageNumber";
        [XMLAttr]
        private const string XMLAttributeSnipLeft = "x1";
        [XMLAttr]
        private const string XMLAttributeSnipTop = "y1";
        [XMLAttr]
        private const string XMLAttributeSnipRight = "x2";
        [XMLAttr]
        private const string XMLAttributeSnipBottom = "y2";

        /// <summary>
        /// Returns null for a null element; otherwise document must be non-null, since its Guid and
        /// FileName are read.
        /// </summary>
        public static ReviewSnip DeserializeReviewSnip(XElement targetSnipElement, IDocument document)
        {
            if (targetSnipElement != null)
            {
                string NAME_ATTR = targetSnipElement.Attribute(PribevioMigrationHelper.XMLAttributeSnipName)?.Value;
                string LEFT_ATTR = targetSnipElement.Attribute(PribevioMigrationHelper.XMLAttributeSnipLeft)?.Value;
                string TOP_ATTR = targetSnipElement.Attribute(PribevioMigrationHelper.XMLAttributeSnipTop)?.Value;
                string RIGHT_ATTR = targetSnipElement.Attribute(PribevioMigrationHelper.XMLAttributeSnipRight)?.Value;
                string BOTTOM_ATTR = targetSnipElement.Attribute(PribevioMigrationHelper.XMLAttributeSnipBottom)?.Value;
                string GUID_ATTR = targetSnipElement.Attribute("guid")?.Value;

                // The constructor below takes its arguments in this order: guid, document guid,
                // file name, name, page, left, top, right, bottom.
                string PAGE_NUMBER_ATTR = targetSnipElement.Attribute(PribevioMigrationHelper.XMLAttributeSnipPageNumber)?.Value;


                // Create target snip
                ReviewSnip targetSnip = new ReviewSnip(TryParseGuid(GUID_ATTR), document.Guid, document.FileName, NAME_ATTR, TryParseInt(PAGE_NUMBER_ATTR), TryParseFloat(LEFT_ATTR), TryParseFloat(TOP_ATTR), TryParseFloat(RIGHT_ATTR), TryParseFloat(BOTTOM_ATTR));
                return targetSnip;
            }

            return null;
        }

        /// <summary>
        /// float.TryParse leaves result at 0 on failure. For example, "12.5" gives 12.5 under
        /// InvariantCulture, while "12,5" or a missing attribute gives 0 after a warning.
        /// </summary>
        private static float TryParseFloat(string rawValue)
        {
            if (!float.TryParse(rawValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
            {
                CoreGlobals.Logger.Warn("PribevioMigrationHelper failed to parse rawValue value as float: " + rawValue);
            }

            return result;
        }

        /// <summary>
        /// On failure result is Guid.Empty, and that value becomes the snip's guid.
        /// </summary>
        private static Guid TryParseGuid(string rawValue)
        {
            if (!Guid.TryParse(rawValue, out Guid result))
            {
                CoreGlobals.Logger.Warn("PribevioMigrationHelper failed to parse rawValue value as System.Guid: " + rawValue);
            }

            return result;
        }

        /// <summary>
        /// Parses with the current culture; a missing attribute (null) fails and yields 0 after a
        /// warning.
        /// </summary>
        private static int TryParseInt(string rawValue)
        {
            if (!int.TryParse(rawValue, out int result))
            {
                CoreGlobals.Logger.Warn("PribevioMigrationHelper failed to parse rawValue value as int: " + rawValue);
            }

            return result;
        }
    }
}
