/*
 * Holds a user's id and name, a creation timestamp, a revision number, column names and a first
 * column index.
 */
namespace IxdeLia.Domain.Models.DataStorage
{
    public class User
    {
        public string Id { get; set; }
        public long CreatedAtUnixTimeStamp { get; set; }
        public int Revision { get; set; }
        public string[] Columns { get; set; }
        public int FirstColumnIndex { get; set; }
        public string UserName { get; set; }
    }
}
