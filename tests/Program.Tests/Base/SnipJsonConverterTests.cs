using System;
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Snips;
using IxdeLia.Serialization.Json;
using Xunit;

namespace Program.Tests.Base
{
    public class SnipJsonConverterTests
    {
        /// <summary>
        /// A snip type together with extra fields picks the class. A Comment carrying
        /// commentThreadId reads as CMCommentSnipDao, and Sum has no class of its own, so it reads
        /// as SnipDao.
        /// </summary>
        public static IEnumerable<object[]> Kinds() => new[]
        {
            new object[] { SnipType.Comment, "", typeof(CommentSnipDao) },
            new object[] { SnipType.Comment, ",\"commentThreadId\":\"t1\"", typeof(CMCommentSnipDao) },
            new object[] { SnipType.Markup, "", typeof(MarkupSnipDao) },
            new object[] { SnipType.Table, ",\"separator\":[{\"type\":1,\"position\":5.5}]", typeof(TableSnipDao) },
            new object[] { SnipType.Redaction, "", typeof(RedactionSnipDao) },
            new object[] { SnipType.Answer, "", typeof(AnswerSnipDao) },
            new object[] { SnipType.Sum, "", typeof(SnipDao) },
        };

        [Theory]
        [MemberData(nameof(Kinds))]
        public void ReadJson_PicksTheClassOfTheSnipType(SnipType type, string extra, Type expected)
        {
            var id = Guid.NewGuid();
            string json = "[{\"id\":\"" + id + "\",\"type\":" + (int)type + ",\"pageNumber\":4,\"x1\":1.5" + extra + "}]";

            var snips = JsonSerializerWrapper.DeserializeObject<List<BaseSnipDao>>(json, new SnipJsonConverter());

            var snip = Assert.Single(snips);
            Assert.IsType(expected, snip);
            Assert.Equal((id, type, 4, 1.5f), (snip.Id, snip.Type, snip.PageNumber, snip.X1));
            if (snip is TableSnipDao table)
            {
                // Separator type 1 in the JSON reads as TableSeparatorType.Row.
                Assert.Equal((TableSeparatorType.Row, 5.5), (table.Separators[0].TableSeparatorType, table.Separators[0].Position));
            }
        }

        [Fact]
        public void ReadJson_TypeOutsideTheEnum_ReadsAsPlainSnip()
        {
            // A numeric type outside the enum still deserializes, as the plain SnipDao, instead of
            // throwing.
            var snips = JsonSerializerWrapper.DeserializeObject<List<BaseSnipDao>>("[{\"type\":999}]", new SnipJsonConverter());

            Assert.IsType<SnipDao>(Assert.Single(snips));
        }
    }
}
