/*
 * Reads user blocks and their operation rows from a one-based worksheet value array. Each user
 * owns four adjacent columns: row 1 holds the start timestamp, id, user name and revision count,
 * and each row below holds the timestamp, type, id and data of one operation.
 * GetUsersFromWorksheet builds User objects whose FirstColumnIndex is the zero-based offset of the
 * block, which GetOperationsForUser then uses to read rows up to the revision count.
 */
using IxdeLia.Domain.Models.DataStorage;
using System.Collections.Generic;
using System.Linq;

namespace IxdeLia.Storage.Sheets
{
    public static class StorageSheetUserHelper
    {
        public static List<User> GetUsersFromWorksheet(object[,] worksheetData, out List<string> malformedUserColumns)
        {
            malformedUserColumns = new List<string>();

            var users = new List<User>();

            if (worksheetData == null)
            {
                return users;
            }

            // Blocks are read four columns at a time, and trailing columns that do not fill a
            // whole block are ignored; indexing from 1 up to GetLength(1) assumes one-based
            // bounds.
            int lastColumnIndex = worksheetData.GetLength(1);

            for (int column = 0; column + 4 <= lastColumnIndex; column += 4)
            {
                var usersStartTimeStampIsValid = long.TryParse(worksheetData[1, column + 1]?.ToString(), out var userStartTimeStamp);
                var userId = worksheetData[1, column + 2] as string;
                var usersRevisionIsValid = int.TryParse(worksheetData[1, column + 4]?.ToString(), out var userRevision);
                var userName = worksheetData[1, column + 3]?.ToString();
                // A block with an unparsable timestamp or revision, or whose id cell is not a
                // non-blank string, is reported by its column letters and skipped. Example: the
                // block at offset 4 is reported as E-H.
                if (!usersStartTimeStampIsValid || string.IsNullOrWhiteSpace(userId) || !usersRevisionIsValid)
                {
                    var start = StorageSheetsHelper.ColumnNumberToColumnName(column);
                    var end = StorageSheetsHelper.ColumnNumberToColumnName((column + 4) - 1);
                    malformedUserColumns.Add(start + "-" + end);
                    continue;
                }

                users.Add(new User
                {
                    Id = userId,
                    CreatedAtUnixTimeStamp = userStartTimeStamp,
                    Revision = userRevision,
                    Columns = Enumerable.Range(0, 4).Select(i => StorageSheetsHelper.ColumnNumberToColumnName(column + i)).ToArray(),
                    FirstColumnIndex = column,
                    UserName = userName
                });
            }

            return users;
        }

        public static IEnumerable<Operation> GetOperationsForUser(User user, object[,] worksheetData, int startRow, out bool lastRowWithinBounds)
        {
            var operations = new List<Operation>();

            var lastRow = StorageSheetsHelper.GetLastRowWithinBoundsForUser(worksheetData, user, out lastRowWithinBounds);

            // Rows run from startRow up to but excluding lastRow, so startRow 2 with Revision 3
            // reads rows 2, 3 and 4; rows that ParseOperation cannot turn into an operation are
            // skipped.
            for (var row = startRow; row < lastRow; row++)
            {
                var timeStamp = worksheetData[row, user.FirstColumnIndex + 1];
                var type = worksheetData[row, user.FirstColumnIndex + 2];
                var id = worksheetData[row, user.FirstColumnIndex + 3];
                var data = worksheetData[row, user.FirstColumnIndex + 4];

                var operation = OperationHelper.ParseOperation(timeStamp, type, id, data);
                if (operation != null)
                {
                    operations.Add(operation);
                }
            }

            return operations;
        }
    }
}
