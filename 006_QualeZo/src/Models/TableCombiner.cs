/*
 * Lines up tables that continue one another by shifting each one horizontally, so that a header
 * text it shares with the first table sits at the same X. The shifted column boxes are merged with
 * those already gathered. The left edges of the merged boxes, minus the first, give the column
 * separators. Header lookup comes from the injected detection service.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.TableDetection;
using QualeZo.Utils;

namespace QualeZo.Models {
    public class TableCombiner(TableHeaderDetectionService headerDetectionService) {
        public IEnumerable<float> GetUniqueColumnSeparators(List<Table> tables) {
            var xCoords = new List<float>();
            if (tables.Count == 0) {
                return xCoords;
            }

            // Column lefts of 10, 80 and 150 give separators 80 and 150.
            return GatherUniqueColumnRectangles(tables).Select(rectangle => rectangle.Left).Skip(1);
        }

        public float GetTableXOffset(Table main, Table movable) {
            if (ReferenceEquals(main, movable)) {
                return 0.0f;
            }
            
            var mainHeaders = headerDetectionService.TryGetTableHeaders(main);
            var moveableHeaders = headerDetectionService.TryGetTableHeaders(movable);
            return GetHeaderOffset(mainHeaders, moveableHeaders);
        }

        private RectangleF[] GatherUniqueColumnRectangles(List<Table> tables) {
            var columns = tables[0].Columns.Select(column => column.GetRectangle()).ToList();
            var headers = headerDetectionService.TryGetTableHeaders(tables[0], tables);

            // If the first table has no headers, its own column boxes are returned in column order
            // and the other tables are not looked at.
            if (headers.Count == 0) {
                return columns.ToArray();
            }

            for (var i = 1; i < tables.Count; i++) {
                var currentHeaders = headerDetectionService.TryGetTableHeaders(tables[i], tables);
                var offset = GetHeaderOffset(headers, currentHeaders);
                
                // Later tables contribute their column data rectangles, shifted by the header
                // offset. A shifted box that overlaps any gathered boxes replaces them all with
                // the union of those boxes and itself.
                foreach (var dataRect in tables[i].Columns.Select(col => col.GetDataRectangle())) {
                    var newColumnRect = dataRect;
                    newColumnRect.Offset(offset, 0.0f);

                    var overlappingColumns = columns
                        .Where(existing => newColumnRect.XOverlapMoreThan(existing, 0.01f)).ToList();

                    if (overlappingColumns.Count == 0) {
                        columns.Add(newColumnRect);
                        continue;
                    }

                    overlappingColumns.Add(newColumnRect);
                    var newColumn = RectangleFUtils.Union(overlappingColumns);
                    columns.RemoveAll(existing => overlappingColumns.Contains(existing));
                    columns.Add(newColumn);
                }
            }

            return columns.OrderBy(rect => rect.Left).ToArray();
        }

        /// <summary>
        /// Uses the first pair with equal Value, scanning main in order. For example, main X 300
        /// and moveable X 280 give 20, which moves the moveable table onto main. Without a match
        /// the offset is 0.
        /// </summary>
        private float GetHeaderOffset(List<IndexValue<string>> main, List<IndexValue<string>> moveable) {
            var foundOffset = false;
            IndexValue<string>? mainOffset = null;
            IndexValue<string>? moveableOffset = null;

            foreach (var mainHeader in main) {
                foreach (var moveableHeader in moveable) {
                    if (mainHeader.Value.Equals(moveableHeader.Value)) {
                        mainOffset = mainHeader;
                        moveableOffset = moveableHeader;
                        foundOffset = true;
                        break;
                    }
                }

                if (foundOffset) {
                    break;
                }
            }

            if (!foundOffset) {
                return 0.0f;
            }

            return mainOffset!.Rectangle.X - moveableOffset!.Rectangle.X;
        }
    }
}
