/*
 * Converts legacy snip XML elements into current snip models. The snip type comes either from the
 * caller or from the element's type attribute, which may be an old numeric code or an old type
 * name. Either form falls back to Text when unrecognized. The type then chooses which legacy class
 * the element is parsed into and which current model is built. The document id always comes from
 * the caller, never from the XML.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Legacy.Snips;
using IxdeLia.Domain.Models.Snips;
using IxdeLia.Serialization.Xml.Attributes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace IxdeLia.Serialization.Xml
{
    public static class SnipDeserializer
    {
        /// <summary>
        /// Old numeric type codes; a code without an entry here resolves to Text.
        /// </summary>
        private static readonly Dictionary<int, SnipType> IndexToTypes = new Dictionary<int, SnipType>
        {
            { 1, SnipType.Validation },
            { 2, SnipType.Exception },
            { 4, SnipType.Text },
            { 5, SnipType.Redaction },
            { 6, SnipType.Sum },
            { 7, SnipType.Table },
            { 8, SnipType.Comment }
        };

        /// <summary>
        /// Old type names, matched case-sensitively; the old name Redact maps to Redaction.
        /// </summary>
        private static readonly Dictionary<string, SnipType> OldSnipTypesToNewSnipTypes = new Dictionary<string, SnipType>
        {
            { "Comment", SnipType.Comment },
            { "Exception", SnipType.Exception },
            { "Redact", SnipType.Redaction },
            { "Sum", SnipType.Sum },
            { "Table", SnipType.Table },
            { "Text", SnipType.Text },
            { "Validation", SnipType.Validation },
        };

        /// <summary>
        /// A null element throws ArgumentNullException from GetSnipType before any parsing.
        /// </summary>
        public static BaseSnipDao Deserialize(Guid documentId, XElement snipElement)
        {
            SnipType snipType = GetSnipType(snipElement);
            return Deserialize(documentId, snipElement, snipType);
        }

        /// <summary>
        /// The caller's snipType alone decides the legacy class and the model built, regardless of
        /// the element's own type attribute.
        /// </summary>
        public static BaseSnipDao Deserialize(Guid documentId, XElement snipElement, SnipType snipType)
        {
            BaseSnipDao snip;
            switch (snipType)
            { 
                case SnipType.Table:
                    LegacyTableSnipDao tableSnip = XmlSerializerWrapper.DeserializeObject<LegacyTableSnipDao>(snipElement.ToString());

                    List<TableSeparatorDao> separators = new List<TableSeparatorDao>();
                    // A legacy separator is dropped when both coordinates are non-negative.
                    // Otherwise a non-negative X makes a column at X, and anything else a row at
                    // Y. For example, X=120, Y=-1 gives a column at 120, and X=-1, Y=40 gives a
                    // row at 40.
                    foreach(LegacyTableSeparatorDao separator in tableSnip.Separators)
                    {
                        if (separator.XPosition >= 0 && separator.YPosition >= 0)
                        {
                            continue;
                        }

                        var type = separator.XPosition >= 0 ? TableSeparatorType.Column : TableSeparatorType.Row;
                        var position = separator.XPosition >= 0 ? separator.XPosition : separator.YPosition;
                        separators.Add(new TableSeparatorDao(type, position, separator.IsRemoved, separator.IsCustom));
                    }

                    // headersSeparatorCoordinate is not read from the element and starts as null.
                    snip = new TableSnipDao(
                        id: tableSnip.Id,
                        documentId: documentId,
                        isManual: tableSnip.IsManual,
                        name: tableSnip.Name,
                        pageNumber: tableSnip.PageNumber,
                        x1: tableSnip.X1,
                        x2: tableSnip.X2,
                        y1: tableSnip.Y1,
                        y2: tableSnip.Y2,
                        separators: separators,
                        headersSeparatorCoordinate: null);
                    break;
                case SnipType.Comment:
                    LegacyCommentSnipDao commentSnip = XmlSerializerWrapper.DeserializeObject<LegacyCommentSnipDao>(snipElement.ToString());
                    // Comment and redaction models take no name, so no name from the element is
                    // carried over.
                    snip = new CommentSnipDao(
                        commentSnip.Id,
                        documentId,
                        commentSnip.Content,
                        commentSnip.PageNumber,
                        commentSnip.X1,
                        commentSnip.X2,
                        commentSnip.Y1,
                        commentSnip.Y2);
                    break;
                case SnipType.Redaction:
                    LegacyRedactionSnipDao redactSnip = XmlSerializerWrapper.DeserializeObject<LegacyRedactionSnipDao>(snipElement.ToString());
                    snip = new RedactionSnipDao(
                        redactSnip.Id,
                        documentId,
                        redactSnip.PageNumber,
                        redactSnip.X1,
                        redactSnip.X2,
                        redactSnip.Y1,
                        redactSnip.Y2);
                    break;
                default:
                    LegacySnipDao otherSnip = XmlSerializerWrapper.DeserializeObject<LegacySnipDao>(snipElement.ToString());
                    // Every other type, including Text, Validation, Exception and Sum, becomes a
                    // generic SnipDao that records snipType explicitly.
                    snip = new SnipDao(
                        otherSnip.Id,
                        documentId,
                        snipType,
                        otherSnip.Name,
                        otherSnip.PageNumber,
                        otherSnip.X1,
                        otherSnip.X2,
                        otherSnip.Y1,
                        otherSnip.Y2);
                    break;
            }

            return snip;
        }

        private static SnipType GetSnipType(XElement snipElement)
        {
            if (snipElement is null)
            {
                throw new ArgumentNullException(nameof(snipElement));
            }

            // A missing or empty type attribute means Text.
            if (snipElement.Attribute("type") is null)
            {
                return SnipType.Text;
            }

            var attribute = snipElement.Attribute("type")?.Value;
            if (String.IsNullOrEmpty(attribute))
            {
                return SnipType.Text;
            }
            else if (attribute.All(char.IsDigit))
            {
                // these are from the old format
                int asInt = Convert.ToInt32(attribute, CultureInfo.InvariantCulture);

                // cover any of the restricted or snip types we have now
                if (asInt < 1 || asInt == 5 || asInt == 8 || asInt > 9 && asInt != 12)
                {
                    asInt = 4; // text
                }

                // Digit strings beyond Int32 range have already thrown OverflowException in the
                // parse. Because && binds tighter than ||, the remap test reads "below 1, or 5, or
                // 8, or above 9 and not 12". Such codes become 4, which is Text. For example, 7
                // stays and gives Table, 5 becomes 4 and gives Text, and 12 passes the remap but
                // has no entry, so it also gives Text.
                if (!IndexToTypes.TryGetValue(asInt, out var type))
                {
                    return SnipType.Text;
                }

                return type;
            }
            else
            {
                // Non-digit text is looked up as an old type name; an unknown name, including a
                // different-case variant, gives Text.
                if (!OldSnipTypesToNewSnipTypes.TryGetValue(attribute, out var type))
                {
                    return SnipType.Text;
                }

                return type;
            }
        }
    }
}
