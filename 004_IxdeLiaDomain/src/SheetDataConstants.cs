/*
 * Sheet layout. Row 1 holds the user entry and records start at row 2. Each holds four columns:
 * user timestamp, id, name and revision, and record timestamp, type, id and data.
 */
namespace IxdeLia.Domain
{
    public class SheetDataConstants
    {
        public const int UserRowLocation = 1;
        public const int DataRowStartLocation = 2;

        /// <summary>
        /// Equals the count of user column positions, 1 through 4.
        /// </summary>
        public const int UserColumnRangeLength = 4;

        public const int UserTimestampColumnPosition = 1;
        public const int UserIdColumnPosition = 2;
        public const int UserNameColumnPosition = 3;
        public const int UserRevisionColumnPosition = 4;

        public const int RecordTimestampColumnPosition = 1;
        public const int RecordTypeColumnPosition = 2;
        public const int RecordIdColumnPosition = 3;
        public const int RecordDataColumnPosition = 4;
    }
}
