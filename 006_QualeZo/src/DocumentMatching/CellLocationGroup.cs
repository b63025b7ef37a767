/*
 * Groups cell locations under one column with a first and last row, where -1 means unset. Clone
 * gives a deep copy: the new group gets its own list of cloned cells, so changing one group's
 * cells never affects the other.
 */
using System;
using System.Collections.Generic;

namespace QualeZo.DocumentMatching
{
    public class CellLocationGroup : ICloneable
    {
        public List<CellLocation> Cells { get; set; }
        public string Column { get; set; }
        public int FirstRow { get; set; } = -1;
        public int LastRow { get; set; } = -1;

        public CellLocationGroup()
        {
            Cells = new List<CellLocation>();
        }

        public object Clone()
        {
            var newGroup = MemberwiseClone() as CellLocationGroup;
            newGroup.Cells = new List<CellLocation>();
            foreach (var cell in Cells)
            {
                newGroup.Cells.Add(cell.Clone() as CellLocation);
            }

            return newGroup;
        }
    }
}
