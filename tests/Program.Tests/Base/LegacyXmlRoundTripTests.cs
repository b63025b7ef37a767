using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy;
using IxdeLia.Domain.Models.Snips;
using IxdeLia.Serialization.Xml;
using Xunit;

namespace Program.Tests.Base
{
    public class LegacyXmlRoundTripTests
    {
        /// <summary>
        /// Elements are matched by local name, so a namespace on the serialized XML does not change
        /// the lookup. First throws when the element is missing, which fails the test at that
        /// point.
        /// </summary>
        private static XElement Child(XElement parent, string name) => parent.Elements().First(e => e.Name.LocalName == name);

        private static IEnumerable<XElement> Children(XElement parent, string name) => parent.Elements().Where(e => e.Name.LocalName == name);

        [Fact]
        public void DocumentWithGroupSettingsAndTableSnip_WrittenAsLegacyXml_ReadsBackThroughTheDeserializers()
        {
            var group = new DocumentGroupDao(Guid.NewGuid(), "Invoices");
            var document = new DocumentMetadataDao(Guid.NewGuid(), group.Id, "a.pdf", @"C:\docs\a.pdf", "docs\\a.pdf",
                StorageType.CustomXml, "anna", new DateTime(2024, 3, 1, 10, 0, 0), null, false,
                new Dictionary<string, List<string>>(), "sum", "anna", null);
            var settings = new List<SettingDao>
            {
                new SettingDao(Guid.NewGuid(), SettingType.Boolean, "b", "true"),
                new SettingDao(Guid.NewGuid(), SettingType.String, "s", "text"),
                new SettingDao(Guid.NewGuid(), SettingType.Decimal, "d", "1.5"),
                new SettingDao(Guid.NewGuid(), SettingType.Int, "i", "7"),
                new SettingDao(Guid.NewGuid(), SettingType.DateTime, "t", "2024-03-01"),
            };
            var table = new TableSnipDao(Guid.NewGuid(), document.Id, true, "T1", 2, 10, 200, 20, 300,
                new List<TableSeparatorDao>
                {
                    new TableSeparatorDao(TableSeparatorType.Column, 120, false, true),
                    new TableSeparatorDao(TableSeparatorType.Row, 150, true, false),
                }, null);

            var legacy = new LegacyIxdeLiaDao(Guid.NewGuid(), false, Guid.NewGuid(), 3, settings,
                new List<DocumentGroupDao> { group }, new List<DocumentMetadataDao> { document },
                new List<CommentSnipDao>(), new List<RangedSnipDao> { table });
            // The whole legacy object is serialized once and each section is then read by its own
            // deserializer. This checks that writer and readers agree on element and attribute
            // names.
            XElement root = XElement.Parse(XmlSerializerWrapper.SerializeObject(legacy));

            // Five setting types are written, so each value's text has to come back unchanged for
            // its type.
            var readSettings = Children(Child(root, "settings"), "setting").Select(SettingsDeserializer.DeserializeSetting).ToList();
            Assert.Equal(settings.Select(s => (s.Type, s.Name, s.Value)), readSettings.Select(s => (s.Type, s.Name, s.Value)));

            var readGroup = DocumentGroupDeserializer.DeserializeDocumentGroup(Child(Child(root, "documentgroups"), "documentgroup"));
            Assert.Equal((group.Id, group.Name), (readGroup.Id, readGroup.Name));

            XElement file = Child(root, "file");
            // The reader gets the group as it was read back, not the original one, so the group
            // link also depends on the round trip.
            var readDocument = DocumentDeserializer.DeserializeDocument(file, new[] { readGroup }, true);
            Assert.Equal((document.Id, group.Id, "a.pdf", StorageType.CustomXml), (readDocument.Id, readDocument.DocumentGroupId, readDocument.Name, readDocument.StorageType));

            var readTable = Assert.IsType<TableSnipDao>(SnipDeserializer.Deserialize(document.Id, Child(file, "snip")));
            Assert.Equal(("T1", 2, true), (readTable.Name, readTable.PageNumber, readTable.IsManual));
            Assert.Equal(new[] { (TableSeparatorType.Column, 120d, false, true), (TableSeparatorType.Row, 150d, true, false) },
                readTable.Separators.Select(s => (s.TableSeparatorType, s.Position, s.IsRemoved, s.IsCustom)));
        }

        [Fact]
        public void Setting_WithUnknownTypeText_Throws()
        {
            // The type attribute carries the enum member name "Boolean". The test pins that this
            // text is rejected with ArgumentException.
            var element = XElement.Parse("<setting guid=\"" + Guid.NewGuid() + "\" type=\"Boolean\" name=\"n\" value=\"v\" />");
            Assert.Throws<ArgumentException>(() => SettingsDeserializer.DeserializeSetting(element));
        }
    }
}
