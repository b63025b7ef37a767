/*
 * Holds a fixed, already built set of tables keyed by page; grouping does nothing, so GetGroupFor
 * and GetGroupsOnPages return null and the share of pages with tables is always zero.
 */
using System.Collections.Generic;
using QualeZo.Models;

namespace QualeZo.TableDetection
{
    public class DataStorageDocumentTables : IDocumentTables
    {
        public Dictionary<int, List<Table>> Tables { get; private set; }

        public DataStorageDocumentTables(Dictionary<int, List<Table>> tables)
        {
            this.Tables = tables;
        }

        public List<Table> GetGroupFor(Table table)
        {
            return null;
        }

        public List<List<Table>> GetGroupsOnPages(int[] pages)
        {
            return null;
        }

        public float GetPercentageOfPagesWithTables()
        {
            return 0;
        }

        public void GroupTables()
        {
        }

        public void RecalculateTables()
        {
        }
    }
}
