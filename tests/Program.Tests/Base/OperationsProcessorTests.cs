using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Serialization.Json;
using IxdeLia.Storage.Sheets;
using Xunit;

namespace Program.Tests.Base
{
    public class OperationsProcessorTests
    {
        private static string Group(Guid id, string name) => JsonSerializerWrapper.SerializeObject(new DocumentGroupDao(id, name));

        /// <summary>A one-based sheet with a block of four columns (timestamp, type, id, data) a user.</summary>
        private static object[,] Sheet(params (string user, long start, object[][] rows)[] users)
        {
            // One header row plus the longest user's rows. For users with 3 and 2 rows the sheet
            // is 4 by 8, and the shorter block's unused cells stay null.
            int height = users.Max(u => u.rows.Length) + 1;
            // Lower bounds of 1 give the one-based array shape the storage helpers read.
            var sheet = (object[,])Array.CreateInstance(typeof(object), new[] { height, users.Length * 4 }, new[] { 1, 1 });
            for (int u = 0; u < users.Length; u++)
            {
                int c = u * 4;
                // Header cells of each block: start timestamp, user id, user name, then the count
                // of operation rows.
                sheet[1, c + 1] = users[u].start.ToString();
                sheet[1, c + 2] = users[u].user;
                sheet[1, c + 3] = users[u].user + " name";
                sheet[1, c + 4] = users[u].rows.Length.ToString();
                for (int r = 0; r < users[u].rows.Length; r++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        sheet[r + 2, c + k + 1] = users[u].rows[r][k];
                    }
                }
            }
            return sheet;
        }

        [Fact]
        public void OperationLogsOfTwoUsers_AreReplayedIntoTheFinalRecords()
        {
            Guid kept = Guid.NewGuid(), renamed = Guid.NewGuid(), deleted = Guid.NewGuid();
            // u2's timestamps 5 and 6 come after u1's 1 to 3, so the update and delete replay
            // after the creates they refer to.
            object[,] sheet = Sheet(
                ("u1", 100, new[]
                {
                    new object[] { "1", "Create", kept.ToString(), Group(kept, "Kept") },
                    new object[] { "2", "Create", renamed.ToString(), Group(renamed, "Old") },
                    new object[] { "3", "Create", deleted.ToString(), Group(deleted, "Gone") },
                }),
                ("u2", 200, new[]
                {
                    new object[] { "5", "Update", renamed.ToString(), Group(renamed, "New") },
                    new object[] { "6", "Delete", deleted.ToString(), Group(deleted, "Gone") },
                }));
            var records = new Dictionary<Guid, DocumentGroupDao>();
            var processor = new OperationsProcessor<DocumentGroupDao>(null, null, "DOCGROUP", records);

            List<IxdeLia.Domain.Models.DataStorage.User> users = StorageSheetUserHelper.GetUsersFromWorksheet(sheet, out var malformed);
            bool warned = false;
            var processed = processor.SetDataRecordsFromWorksheetData(users, sheet, ref warned);

            Assert.Empty(malformed);
            Assert.Equal(new[] { "u1", "u2" }, users.Select(u => u.Id));
            Assert.Equal(new Dictionary<Guid, string> { [kept] = "Kept", [renamed] = "New" }, records.ToDictionary(r => r.Key, r => r.Value.Name));
            // One Create remains for each surviving record. The rename ends as the created
            // record's name, and the deleted record leaves no entry.
            Assert.Equal(new[] { OperationType.Create, OperationType.Create }, processed.Select(p => p.Type));
            Assert.False(warned);
        }

        [Fact]
        public void MalformedUserBlock_IsReportedByItsColumns_AndARevisionPastTheSheetWarns()
        {
            Guid id = Guid.NewGuid();
            object[,] sheet = Sheet(("u1", 100, new[] { new object[] { "1", "Create", id.ToString(), Group(id, "A") } }), ("u2", 0, new object[0][]));
            // Column 5 is u2's timestamp header, so u2's block, columns E to H, is reported as
            // malformed and dropped.
            sheet[1, 5] = "not a timestamp";
            // Column 4 is u1's row count. The sheet is only 2 rows high, so claiming 5 rows goes
            // past it and sets the warning.
            sheet[1, 4] = "5";

            var users = StorageSheetUserHelper.GetUsersFromWorksheet(sheet, out var malformed);
            bool warned = false;
            new OperationsProcessor<DocumentGroupDao>(null, null, "DOCGROUP", new Dictionary<Guid, DocumentGroupDao>()).SetDataRecordsFromWorksheetData(users, sheet, ref warned);

            Assert.Equal(new[] { "E-H" }, malformed);
            Assert.Single(users);
            Assert.True(warned);
        }
    }
}
