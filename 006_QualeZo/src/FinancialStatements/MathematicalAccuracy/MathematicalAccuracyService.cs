/*
 * Detects arithmetic totals in extracted tables: cells whose amount equals the sum of a run of
 * neighbouring amounts in the same column or row. FindSumsForTable searches columns upward and
 * downward and rows leftward and rightward. Each orientation runs the fixed Rounds list against
 * one AccumulativeResult, whose used-total and used-component sets keep later rounds from reusing
 * cells. Within a round, exact matches are found per list, then ExtrapolateLastIteration copies
 * the best pattern to parallel lists and prunes weak candidates before the iteration is committed.
 * The table keeps whichever vertical and whichever horizontal orientation found more correct sums,
 * raises SumFound for each kept sum, and flags near-miss sums. All tuning comes from the static
 * Settings, which Configure replaces for every caller.
 */
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QualeZo.FinancialStatements.MathematicalAccuracy
{
    public static class MathematicalAccuracyService
    {
        /// <summary>
        /// Shared by all threads and tables. The getters below read it on every access, so a
        /// Configure call made during a run changes the thresholds for searches already in
        /// progress.
        /// </summary>
        private static MathematicalAccuracySettings Settings { get; set; } = new MathematicalAccuracySettings();

        #region Getters on properties

        private static int JumpSumYAllowance => Settings.JumpSumYAllowance;
        private static decimal MaxDeviation => Settings.MaxDeviation;
        private static int MinNumberOfComponents => Settings.MinNumberOfComponents;
        private static int MinNumberOfComponentsForExtrapolation => Settings.MinNumberOfComponentsForExtrapolation;
        private static int MinNumberOfPartsForDefiniteSum => Settings.MinNumberOfPartsForDefiniteSum;
        private static float MaxDeviationForSensibleSum => Settings.MaxDeviationForSensibleSum;
        private static float MinSensibleExtrapolationRatio => Settings.MinSensibleExtrapolationRatio;
        private static int MinAmountsInRow => Settings.MinAmountsInRow;
        private static bool FilterTrailingZeros => Settings.FilterTrailingZeros;
        private static bool HorizontalTotalCannotOverlapVerticalTotals => Settings.HorizontalTotalCannotOverlapVerticalTotals;

        #endregion

        /// <summary>
        /// Replaces the whole settings object rather than merging. The argument must be non-null,
        /// because every getter dereferences it.
        /// </summary>
        public static void Configure(MathematicalAccuracySettings settings)
        {
            Settings = settings;
        }

        #region Finding sums

        /// <summary>
        /// Rounds run in this order for every orientation and share one AccumulativeResult. The
        /// first also triggers jump-sum search, for Up only. Reverse rounds search the opposite
        /// direction. The fourth lets a cell already used as a total be a total again, unless it
        /// already totals a committed sum in the same orientation. The fifth and sixth accept
        /// near-miss totals, but only when nothing has been found yet. The last two repeat plain
        /// passes against the used-cell sets the earlier rounds left behind.
        /// </summary>
        private static List<RoundSettings> Rounds = new List<RoundSettings>
        {
            new RoundSettings
            {
                FindJumpSums = true
            },
            new RoundSettings
            {
                Reverse = true
            },
            new RoundSettings(),
            new RoundSettings
            {
                Reverse = true,
                CanReuseReverseTotals = true
            },
            new RoundSettings
            {
                CheckDeviation = true,
                OnlyIfNoSums = true
            },
            new RoundSettings
            {
                Reverse = true,
                CheckDeviation = true,
                OnlyIfNoSums = true
            },
            new RoundSettings(),
            new RoundSettings
            {
                Reverse = true
            }
        };

        /// <summary>
        /// Switches for one pass of FindSumsForRound. Reverse flips the orientation, and
        /// OnlyIfNoSums skips the pass once any sum exists. CheckDeviation enables
        /// SumsWithDeviation. CanReuseReverseTotals replaces the UsedAsTotal test with a check
        /// against committed sums in the same orientation.
        /// </summary>
        private sealed class RoundSettings
        {
            public bool Reverse { get; set; }

            public bool AllowSingleComponentSums { get; set; }

            public bool FindJumpSums { get; set; }

            public bool CanReuseReverseTotals { get; set; }

            public bool CheckDeviation { get; set; }

            public bool OnlyIfNoSums { get; set; }
        }

        /// <summary>
        /// Search state for one table in one starting orientation, carried across all rounds and
        /// passes. SumsForLastIteration holds the current pass's candidates, which extrapolation
        /// may prune or extend before FindSumsForRound appends them to Sums. UsedComponents and
        /// UsedAsTotal exclude cells from later matches. RemoveSumFromLastIteration is the only
        /// place that takes cells back out of them.
        /// </summary>
        private sealed class AccumulativeResult
        {
            public List<Sum> Sums { get; } = new List<Sum>();

            public List<Sum> SumsForLastIteration { get; set; } = new List<Sum>();

            public HashSet<AmountCell> UsedComponents { get; set; } = new HashSet<AmountCell>();

            public HashSet<AmountCell> UsedAsTotal { get; set; } = new HashSet<AmountCell>();
        }

        public delegate void SumAddedHandler(Sum sum);

        /// <summary>
        /// Raised once per kept sum inside FindSumsForTable, before the sum's Table is assigned and
        /// before HasDeviation is refreshed. In the parallel path of FindSumsForTables, handlers
        /// can run concurrently on several threads.
        /// </summary>
        public static event SumAddedHandler SumFound;

        /// <summary>
        /// Gathers sums from every table into one list whose order is unrelated to the table order.
        /// In parallel mode, an exception in one table is logged and that table contributes
        /// nothing, while the other tables continue. In synchronous mode the exception propagates
        /// and the sums collected so far are lost.
        /// </summary>
        public static List<Sum> FindSumsForTables(IEnumerable<Table> tables, bool runSynchronous = false)
        {
            ConcurrentBag<Sum> resultsBag = new ConcurrentBag<Sum>();

            if (runSynchronous)
            {
                foreach (Table table in tables)
                {
                    foreach (Sum sum in FindSumsForTable(table))
                    {
                        resultsBag.Add(sum);
                    }
                }
            }
            else
            {
                Parallel.ForEach(tables, table =>
                {
                    try
                    {
                        foreach (Sum sum in FindSumsForTable(table))
                        {
                            resultsBag.Add(sum);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The logger may be null, in which case the failure is dropped without a
                        // trace.
                        CoreGlobals.Logger?.Error($"{nameof(FindSumsForTables)} -> {nameof(Parallel)}.{nameof(Parallel.ForEach)}", ex);
                    }
                });
            }

            return resultsBag.ToList();
        }

        /// <summary>
        /// Runs all four orientations independently, each with fresh state. It then keeps whichever
        /// vertical search produced more correct sums and whichever horizontal search did, with
        /// ties going to Up and to Left. Each kept sum is announced, linked to the table and, if
        /// wrong, checked for a small deviation.
        /// </summary>
        public static List<Sum> FindSumsForTable(Table table)
        {
            List<Sum> result = new List<Sum>();
            List<List<AmountCell>> columns = table.GetAmountColumnCells();
            List<List<AmountCell>> rows = table.GetAmountRowCells();

            AccumulativeResult upResult = FindSumsForRowsOrColumns(columns, ReviewOrientation.Up);
            AccumulativeResult downResult = FindSumsForRowsOrColumns(columns, ReviewOrientation.Down);
            // Rows with fewer than MinAmountsInRow amounts are left out of the horizontal searches
            // only; columns are always searched in full.
            AccumulativeResult leftResult = FindSumsForRowsOrColumns(rows.Where(row => row.Count >= MinAmountsInRow).ToList(), ReviewOrientation.Left);
            AccumulativeResult rightResult = FindSumsForRowsOrColumns(rows.Where(row => row.Count >= MinAmountsInRow).ToList(), ReviewOrientation.Right);

            // Example: if Up finds 4 correct sums and Down also finds 4, Up's list is taken whole,
            // including its wrong sums.
            if (upResult.Sums.Count(sum => sum.Correct) >= downResult.Sums.Count(sum => sum.Correct))
            {
                result.AddRange(upResult.Sums);
            }
            else
            {
                result.AddRange(downResult.Sums);
            }

            if (leftResult.Sums.Count(sum => sum.Correct) >= rightResult.Sums.Count(sum => sum.Correct))
            {
                // With the overlap setting on, a horizontal sum is dropped when its total's
                // IndexedLocation is the same as that of any vertical total already taken. The
                // cast to object makes this a reference comparison.
                List<Sum> sumsToTake = HorizontalTotalCannotOverlapVerticalTotals ? leftResult.Sums.Where(sum1 => result.All(sum2 => (object)sum1.Total.IndexedLocation != sum2.Total.IndexedLocation)).ToList() : leftResult.Sums;
                result.AddRange(sumsToTake);
            }
            else
            {
                List<Sum> sumsToTake = HorizontalTotalCannotOverlapVerticalTotals ? rightResult.Sums.Where(sum1 => result.All(sum2 => (object)sum1.Total.IndexedLocation != sum2.Total.IndexedLocation)).ToList() : rightResult.Sums;
                result.AddRange(sumsToTake);
            }

            foreach (Sum sum in result)
            {
                SumFound?.Invoke(sum);
            }

            foreach (Sum sum in result)
            {
                sum.Table = table;
            }

            RefreshDeviationSums(result);

            return result;
        }

        /// <summary>
        /// Runs every round in order on one shared state, so cells claimed in an earlier round are
        /// unavailable later. Jump sums are searched only for Up, after the flagged round. They go
        /// straight into Sums, bypassing the extrapolation pruning that round results get.
        /// </summary>
        private static AccumulativeResult FindSumsForRowsOrColumns(List<List<AmountCell>> rowsOrColumns, ReviewOrientation orientation)
        {
            AccumulativeResult result = new AccumulativeResult();

            foreach (RoundSettings roundSettings in Rounds)
            {
                FindSumsForRound(result, rowsOrColumns, orientation, roundSettings);

                if (orientation == ReviewOrientation.Up && roundSettings.FindJumpSums)
                {
                    result.Sums.AddRange(FindJumpSumsForRowsOrColumns(result, rowsOrColumns));
                }
            }

            return result;
        }

        /// <summary>
        /// Repeats passes over the lists until every list is in the skip list; an empty input never
        /// enters the loop. Each pass resets the candidates, searches each remaining list, lets
        /// extrapolation prune and extend the candidates, and then commits them. Totals found in
        /// one pass are excluded from later passes by the UsedAsTotal or committed-sum checks in
        /// FindSumsInList, so each pass looks for new totals.
        /// </summary>
        private static void FindSumsForRound(AccumulativeResult result, List<List<AmountCell>> rowsOrColumns, ReviewOrientation originalOrientation, RoundSettings roundSettings)
        {
            if (roundSettings.OnlyIfNoSums && result.Sums.Any())
            {
                return;
            }

            int minNumberOfComponents = roundSettings.AllowSingleComponentSums ? 1 : MinNumberOfComponents;
            ReviewOrientation orientation = roundSettings.Reverse ? originalOrientation.Reverse() : originalOrientation;
            bool sumFoundInAnyIteration = false;

            int i = 0;
            List<List<AmountCell>> columnsToSkip = new List<List<AmountCell>>();

            while (columnsToSkip.Count != rowsOrColumns.Count)
            {
                result.SumsForLastIteration = new List<Sum>();

                // This is a deferred query, evaluated again by the skip loop below against the
                // skip list as it stands at that point. Lists are matched by reference.
                IEnumerable<List<AmountCell>> rowsOrColumnsToTake = rowsOrColumns.Where(col => !columnsToSkip.Contains(col));

                foreach (List<AmountCell> rowOrColumn in rowsOrColumnsToTake)
                {
                    FindSumsInList(result, rowOrColumn, orientation, minNumberOfComponents, roundSettings.CanReuseReverseTotals, roundSettings.CheckDeviation);
                }

                // Extrapolation runs before the skip test, so totals it places in a list count as
                // a find there and keep that list in play for the next pass.
                ExtrapolateLastIteration(result, rowsOrColumns, orientation);

                // The first pass never skips, so every round over non-empty input makes at least
                // two passes.
                if (i > 0)
                {
                    foreach (List<AmountCell> rowOrColumn in rowsOrColumnsToTake)
                    {
                        if (!result.SumsForLastIteration.Any(sum => TableCellBelongsInAxis(sum.Total, rowOrColumn, orientation.IsVertical())))
                        {
                            // quick win: if there are no sums found, never visit this column again since sums are never going to be found here
                            columnsToSkip.Add(rowOrColumn);
                        }
                    }
                }

                // Candidates become committed only here, after extrapolation has had its chance to
                // remove them.
                result.Sums.AddRange(result.SumsForLastIteration);

                ++i;

                sumFoundInAnyIteration = sumFoundInAnyIteration || result.SumsForLastIteration.Any();
            }
        }

        /// <summary>
        /// Pairs each column with the most recent earlier column holding at least two cells, and
        /// looks for cells that total a run of cells in that neighbour. Each call to
        /// FindJumpSumsInColumn returns at most one sum and marks its total as used. Calling again
        /// until it returns nothing therefore collects the sums one by one, and the repeat finds
        /// are flagged as totals of totals.
        /// </summary>
        private static List<Sum> FindJumpSumsForRowsOrColumns(AccumulativeResult accumulativeResult, List<List<AmountCell>> rowsOrColumns)
        {
            List<Sum> result = new List<Sum>();
            List<AmountCell> previousColumn = null;

            foreach (List<AmountCell> currentColumn in rowsOrColumns)
            {
                // The stored neighbour is a reversed copy too, so both columns are walked in the
                // same direction.
                List<AmountCell> reversedCurrentColumn = Enumerable.Reverse(currentColumn).ToList();

                if (previousColumn != null)
                {
                    List<Sum> sums = FindJumpSumsInColumn(accumulativeResult, reversedCurrentColumn, previousColumn);

                    // keep finding jump sums until none are found anymore
                    while (sums.Count > 0)
                    {
                        result.AddRange(sums);

                        sums = FindJumpSumsInColumn(accumulativeResult, reversedCurrentColumn, previousColumn, true);
                    }
                }

                // Columns with zero or one cell never become the neighbour, so such a column does
                // not break the pairing with the column before it.
                if (reversedCurrentColumn.Count > 1)
                {
                    previousColumn = reversedCurrentColumn;
                }
            }

            return result;
        }

        /// <summary>
        /// Decides membership by comparing with the first cell only: its Column for vertical axes
        /// and its Row for horizontal ones. An empty list never matches.
        /// </summary>
        private static bool TableCellBelongsInAxis(AmountCell c, List<AmountCell> cs, bool isVertical)
        {
            if (cs.Count > 0)
            {
                if (isVertical == false)
                {
                    return Equals(c.Row, cs.First().Row);
                }
                else
                {
                    return Equals(c.Column, cs.First().Column);
                }
            }

            return false;
        }

        /// <summary>
        /// Handles each unused cell in the current column that stands apart from the cell after it.
        /// For such a cell it finds the first neighbour-column cell that overlaps its row and whose
        /// bottom lies within JumpSumYAllowance of its top. It then gathers the following neighbour
        /// cells until they add up exactly to the candidate with at least two parts. Zero cells are
        /// passed over but mark the result as a total of totals; cells already used as components
        /// are passed over without effect.
        /// </summary>
        private static List<Sum> FindJumpSumsInColumn(
            AccumulativeResult accumulativeResult,
            List<AmountCell> currentColumn,
            List<AmountCell> previousColumn,
            bool printAsMultipleSnips = false
        )
        {
            List<Sum> result = new List<Sum>();

            for (int i = 0; i < currentColumn.Count; ++i)
            {
                AmountCell jumpSum = currentColumn[i];
                bool jumpSumOfTotals = false;

                if (accumulativeResult.UsedAsTotal.Contains(jumpSum))
                {
                    // skip jump sums that we have already included in a sum
                    continue;
                }

                // skip cells that touch the next cell in the column
                if (i != currentColumn.Count - 1)
                {
                    // A gap of at most JumpSumYAllowance between the next cell's bottom and this
                    // cell's top counts as touching. The last cell has no next cell and is always
                    // tried.
                    if (!(Math.Abs(currentColumn[i + 1].Rectangle.Bottom - jumpSum.Rectangle.Top) > JumpSumYAllowance))
                    {
                        continue;
                    }
                }

                List<AmountCell> jumpSumParts = new List<AmountCell>();

                // Example: for a candidate of 100 with neighbour cells 40, 0, 60 from the start,
                // 40 is taken, 0 sets the total-of-totals flag, and 60 brings the sum to 100 with
                // two parts, so gathering stops. A single first part equal to the candidate is not
                // enough, because two parts are required.
                int n = 0;

                for (; n < previousColumn.Count; ++n)
                {
                    // If no neighbour cell passes both tests, n ends at the list's end and nothing
                    // is gathered. The touching test here is strict, whereas the test above treats
                    // a gap equal to the allowance as touching.
                    bool jumpSumIsOnSameRow = jumpSum.Rectangle.Bottom > previousColumn[n].Rectangle.Top;
                    bool jumpSumIsTouchingFromBottom = Math.Abs(previousColumn[n].Rectangle.Bottom - jumpSum.Rectangle.Top) < JumpSumYAllowance;

                    if (jumpSumIsOnSameRow && jumpSumIsTouchingFromBottom)
                    {
                        // start gathering components from the cell next to the jump sum
                        break;
                    }
                }

                // gather cells until we have a list of cells that consists in total exactly the jump sum
                while ((jumpSum.Value != jumpSumParts.Sum(tuple => tuple.Value) || jumpSumParts.Count < 2) && n < previousColumn.Count)
                {
                    AmountCell component = previousColumn[n];

                    // skip over the gaps in the table
                    if (component.Value == 0.0m)
                    {
                        jumpSumOfTotals = true;
                    }
                    else
                    {
                        if (!accumulativeResult.UsedComponents.Contains(component))
                        {
                            jumpSumParts.Add(component);
                        }
                    }

                    ++n;
                }

                // Gathering can also stop at the end of the neighbour column, so both the part
                // count and the exact total are checked again.
                if (jumpSumParts.Count > 1)
                {
                    if (jumpSumParts.Sum(tuple => tuple.Value) == jumpSum.Value)
                    {
                        foreach (AmountCell cell in jumpSumParts)
                        {
                            accumulativeResult.UsedComponents.Add(cell);
                        }

                        // Marking the total and parts as used lets the caller's repeat loop move
                        // on to the next candidate instead of finding this one again.
                        accumulativeResult.UsedAsTotal.Add(jumpSum);

                        result.Add(new Sum
                        {
                            Total = jumpSum,
                            Parts = jumpSumParts,
                            Orientation = ReviewOrientation.Up,
                            TotalOfTotals = jumpSumOfTotals || printAsMultipleSnips,
                            IsJumpSum = true
                        });

                        // only need a single jump sum per table [used for splitting a column]
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Treats each cell, in reading order or reversed, as a candidate total and tries to build
        /// it from the unused cells that follow it. Candidates already serving as totals are
        /// skipped. Accepted sums claim their parts and total and go into SumsForLastIteration,
        /// where they still await extrapolation and commitment.
        /// </summary>
        private static void FindSumsInList(AccumulativeResult accumulativeResult, List<AmountCell> tableCells, ReviewOrientation orientation, int minNumberOfComponents, bool canUseReverseTotals, bool allowDeviationSums)
        {
            List<AmountCell> currentColumn = orientation.IsReadingDirection() ? tableCells : Enumerable.Reverse(tableCells).ToList();

            for (int n = 0; n < currentColumn.Count; ++n)
            {
                AmountCell tableCell = currentColumn[n];

                // Only committed sums in the same orientation block the cell here. Having totalled
                // a sum in the opposite orientation, or being listed in UsedAsTotal, does not.
                if (canUseReverseTotals && accumulativeResult.Sums.Any(sum => sum.Total == tableCell && sum.Orientation == orientation))
                {
                    // already a sum has been found with this total that wasn't a reverse total, so skip it
                    continue;
                }

                if (!canUseReverseTotals && accumulativeResult.UsedAsTotal.Contains(tableCell))
                {
                    // already used in a different sum, so skip it
                    continue;
                }

                // Components are looked for only after the candidate, in the current order.
                int cellIndex = n + 1;

                // The returned list may not add up. It holds everything up to the first exact
                // match or the end of the list, so the checks below decide.
                List<AmountCell> sumComponents = FindSumComponentsForTargetSum(accumulativeResult, cellIndex, currentColumn, tableCell.Value, minNumberOfComponents, FilterTrailingZeros);

                // Example: a total of 3 with parts 2 and 1, in either order, is dropped; a total
                // of 3 with parts 1.5 and 1.5 is kept.
                if (tableCell.Value == 3.0m && sumComponents.Count == 2)
                {
                    // disregard false positives where components sum up to 3 while they are not part of a sum, but just a component in a list
                    if (sumComponents.Any(c => c.Value == 2.0m))
                    {
                        if (sumComponents.Any(c => c.Value == 1.0m))
                        {
                            continue;
                        }
                    }
                }

                bool sumsUp = SumsUp(sumComponents, tableCell.Value);
                // Near misses count only in rounds with CheckDeviation, and they produce sums
                // marked Wrong.
                bool sumsUpWithDeviation = SumsWithDeviation(tableCell.Value, sumComponents, allowDeviationSums);

                if ((sumComponents.Count >= minNumberOfComponents) && (sumsUp || sumsUpWithDeviation))
                {
                    // Example, if MinNumberOfComponents is 2: target 5 over cells 5 and 0 stops at
                    // [5, 0], which already sums to 5. Trimming leaves [5], and the candidate is
                    // dropped before any cell is claimed. The loop stops before index 0, so the
                    // first component always survives.
                    if (FilterTrailingZeros)
                    {
                        for (int i = sumComponents.Count - 1; i != 0 && sumComponents[i].Value == 0; i--)
                        {
                            sumComponents.RemoveAt(i);
                        }

                        if (sumComponents.Count < minNumberOfComponents)
                        {
                            continue;
                        }
                    }

                    foreach (AmountCell tableCell2 in sumComponents)
                    {
                        accumulativeResult.UsedComponents.Add(tableCell2);
                    }

                    accumulativeResult.UsedAsTotal.Add(tableCell);

                    // TotalOfTotals is true when any part is itself a total, whether found earlier
                    // or in this pass. Wrong marks matches that pass only within the deviation.
                    var sum = new Sum
                    {
                        Total = tableCell,
                        Parts = sumComponents,
                        Orientation = orientation,
                        TotalOfTotals = sumComponents.Any(component => accumulativeResult.UsedAsTotal.Contains(component)),
                        Wrong = !sumsUp
                    };

                    accumulativeResult.SumsForLastIteration.Add(sum);
                }
            }
        }

        /// <summary>
        /// Walks forward from cellIndex, skipping cells already claimed as components. It stops
        /// when ShouldContinueAddingSumComponents reports the list is enough or the cells run out.
        /// It claims nothing; the caller does that on acceptance.
        /// </summary>
        private static List<AmountCell> FindSumComponentsForTargetSum(AccumulativeResult accumulativeResult, int cellIndex, List<AmountCell> cells, decimal targetSum, int minNumberOfComponents, bool filterTrailingZeros)
        {
            List<AmountCell> sumComponents = new List<AmountCell>();

            while (cellIndex < cells.Count && ShouldContinueAddingSumComponents(targetSum, minNumberOfComponents, filterTrailingZeros, sumComponents))
            {
                if (!accumulativeResult.UsedComponents.Contains(cells[cellIndex]))
                {
                    sumComponents.Add(cells[cellIndex]);
                }

                ++cellIndex;
            }

            return sumComponents;
        }

        /// <summary>
        /// Keeps adding while there are too few parts, while every part so far is zero (with
        /// trailing-zero filtering on), or while the parts do not yet sum exactly. With filtering
        /// on, a zero total is therefore never matched by zeros alone.
        /// </summary>
        private static bool ShouldContinueAddingSumComponents(decimal targetSum, int minNumberOfComponents, bool filterTrailingZeros, List<AmountCell> sumComponents)
        {
            if (sumComponents.Count < minNumberOfComponents)
            {
                return true;
            }

            if (filterTrailingZeros && sumComponents.All(c => c.Value == 0))
            {
                return true;
            }

            return !SumsUp(sumComponents, targetSum);
        }

        /// <summary>
        /// Uses exact decimal equality; an empty list sums to 0.
        /// </summary>
        private static bool SumsUp(List<AmountCell> sumComponents, decimal amount)
        {
            return amount == sumComponents.Sum(tuple => tuple.Value);
        }

        /// <summary>
        /// Accepts only totals strictly above 100 whose parts fall inside the inclusive band of
        /// MaxDeviation on either side. Example with MaxDeviation 1: a total of 250 with parts
        /// summing to 249 or 251 passes, but 248 does not.
        /// </summary>
        private static bool SumsWithDeviation(decimal amount, IEnumerable<AmountCell> parts, bool allowDeviationSums)
        {
            if (!allowDeviationSums)
            {
                return false;
            }

            decimal partsSum = parts.Sum(p => p.Value);

            return amount > 100 && (partsSum >= amount - MaxDeviation) && (partsSum <= amount + MaxDeviation);
        }

        /// <summary>
        /// Undoes what acceptance did: it drops the candidate, frees its total unconditionally, and
        /// frees each part unless another remaining candidate of this pass uses it. Committed sums
        /// in Sums are not consulted.
        /// </summary>
        private static void RemoveSumFromLastIteration(AccumulativeResult accumulativeResult, Sum sum)
        {
            accumulativeResult.SumsForLastIteration.Remove(sum);
            accumulativeResult.UsedAsTotal.Remove(sum.Total);

            foreach (AmountCell part in sum.Parts)
            {
                if (!accumulativeResult.SumsForLastIteration.Any(sum2 => sum != sum2 && sum2.Parts.Any(p => part == p)))
                {
                    // only remove a component if it is not part of another sum
                    accumulativeResult.UsedComponents.Remove(part);
                }
            }
        }

        /// <summary>
        /// Groups this pass's candidates by the total's row for a vertical search or column for a
        /// horizontal one. The winner in each group is the candidate whose layout, copied onto the
        /// parallel lists, yields the most correct extrapolated sums. If too few of its
        /// extrapolations are close, the group's short candidates are dropped. Otherwise the
        /// siblings go, the extrapolations are added and claimed, and later groups lose candidates
        /// that use any of this group's totals as parts.
        /// </summary>
        private static void ExtrapolateLastIteration(AccumulativeResult accumulativeResult, List<List<AmountCell>> rowsOrColumns, ReviewOrientation orientation)
        {
            List<List<Sum>> sumsPerRowOrColumn = GetSumsOnSameAxis(accumulativeResult.SumsForLastIteration, orientation);

            if (sumsPerRowOrColumn.Count == 0)
            {
                return;
            }

            switch (orientation)
            {
                case ReviewOrientation.Up:
                    // Groups are ordered by their totals' position: ascending rows for Up,
                    // descending for Down, ascending columns for Left and descending for Right.
                    // This order lets earlier groups prune later ones.
                    sumsPerRowOrColumn = sumsPerRowOrColumn.OrderBy(sums => sums.First().Total.Row).ToList();
                    break;
                case ReviewOrientation.Down:
                    sumsPerRowOrColumn = sumsPerRowOrColumn.OrderByDescending(sums => sums.First().Total.Row).ToList();
                    break;
                case ReviewOrientation.Left:
                    sumsPerRowOrColumn = sumsPerRowOrColumn.OrderBy(sums => sums.First().Total.Column).ToList();
                    break;
                case ReviewOrientation.Right:
                    sumsPerRowOrColumn = sumsPerRowOrColumn.OrderByDescending(sums => sums.First().Total.Column).ToList();
                    break;
            }

            for (int i = 0; i < sumsPerRowOrColumn.Count; ++i)
            {
                List<Sum> sums = sumsPerRowOrColumn[i];

                // Groups made only of jump sums come out of GetSumsOnSameAxis empty.
                if (sums.Count == 0)
                {
                    continue;
                }

                // take the best sum and do its siblings too, but if it's low-quality, remove all siblings
                Sum bestSum = null;
                int? bestSumCountValid = null;
                List<Sum> bestExtrapolatedSums = new List<Sum>();

                foreach (Sum sum in sums)
                {
                    List<Sum> extrapolatedSums = ExtrapolateSum(accumulativeResult, sum, rowsOrColumns);
                    int extrapolatedSumsValidCount = extrapolatedSums.Count(s => s.Correct);

                    // Example: with candidate A (3 parts, 2 correct extrapolations) and B (4
                    // parts, 2 correct), B wins the tie on part count; a candidate C with 3
                    // correct would beat both.
                    if (bestSum == null || extrapolatedSumsValidCount > bestSumCountValid || (extrapolatedSumsValidCount == bestSumCountValid && sum.Parts.Count > bestSum.Parts.Count))
                    {
                        bestSum = sum;
                        bestSumCountValid = extrapolatedSumsValidCount;
                        bestExtrapolatedSums = extrapolatedSums;
                    }
                }

                // This is the share of extrapolations whose deviation relative to the total is
                // under MaxDeviationForSensibleSum; a zero total is divided by 0.01 instead.
                // Example: a deviation of 2 on a total of 200 gives 0.01. With no extrapolations
                // the ratio is 0/0, which is NaN in float, so the test below is false and the
                // group takes the keep branch.
                float sensibleSumRatio = bestExtrapolatedSums.Count(sum => (float)(Math.Abs(sum.Deviation) / Math.Max(Math.Abs(sum.Total.Value), 0.01m)) < MaxDeviationForSensibleSum) / (float)bestExtrapolatedSums.Count;

                if (sensibleSumRatio < MinSensibleExtrapolationRatio)
                {
                    // this row probably belongs to the upper rows, since here both the extrapolated sums but also the above extrapolated sums set are worse

                    // remove only the sums with too few parts to be definite, we may still be able to extrapolate other sums in the axis
                    foreach (Sum sum in sums)
                    {
                        if (sum.Parts.Count < MinNumberOfPartsForDefiniteSum)
                        {
                            RemoveSumFromLastIteration(accumulativeResult, sum);
                        }
                    }
                }
                else
                {
                    foreach (Sum sum in sums)
                    {
                        if (sum != bestSum)
                        {
                            RemoveSumFromLastIteration(accumulativeResult, sum);
                        }
                    }

                    // Recomputed rather than reusing bestExtrapolatedSums, because removing the
                    // siblings freed totals, which can change which cells qualify as parts.
                    List<Sum> extrapolatedSums = ExtrapolateSum(accumulativeResult, bestSum, rowsOrColumns).ToList();

                    foreach (Sum extrapolatedSum in extrapolatedSums)
                    {
                        // Claiming the extrapolated totals and parts keeps later groups and passes
                        // from reusing them.
                        accumulativeResult.UsedAsTotal.Add(extrapolatedSum.Total);

                        foreach (AmountCell part in extrapolatedSum.Parts)
                        {
                            accumulativeResult.UsedComponents.Add(part);
                        }
                    }

                    accumulativeResult.SumsForLastIteration.AddRange(extrapolatedSums);

                    // The best sum joins its extrapolations, so later groups that use its total as
                    // a part are pruned too.
                    var extrapolationGroup = new List<Sum>(extrapolatedSums)
                    {
                        bestSum
                    };

                    for (int n = i + 1; n < sumsPerRowOrColumn.Count; ++n)
                    {
                        List<Sum> sumsForThisRowOrColumn = sumsPerRowOrColumn[n];

                        // all rows and columns below need to be removed now when they contain a total that was calculated here
                        foreach (Sum s in sumsForThisRowOrColumn.Where(sum => extrapolationGroup.Any(s => sum.Parts.Contains(s.Total))).ToList())
                        {
                            // The loop iterates over a ToList copy, which is what allows removing
                            // from the group here.
                            sumsForThisRowOrColumn.Remove(s);
                            RemoveSumFromLastIteration(accumulativeResult, s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one group per distinct total row (vertical) or column (horizontal), leaving jump
        /// sums out of each group. Group order follows the HashSet, and the caller reorders the
        /// groups.
        /// </summary>
        private static List<List<Sum>> GetSumsOnSameAxis(List<Sum> sumsForDirection, ReviewOrientation orientation)
        {
            List<List<Sum>> result = new List<List<Sum>>();

            if (orientation.IsVertical())
            {
                foreach (int row in new HashSet<int>(sumsForDirection.Select(sum => sum.Total.Row)))
                {
                    result.Add(sumsForDirection.Where(sum => sum.IsJumpSum == false && sum.Total.Row == row).ToList());
                }
            }
            else
            {
                foreach (int column in new HashSet<int>(sumsForDirection.Select(sum => sum.Total.Column)))
                {
                    result.Add(sumsForDirection.Where(sum => sum.IsJumpSum == false && sum.Total.Column == column).ToList());
                }
            }

            return result;
        }

        /// <summary>
        /// Copies one sum's layout onto every list. Each cell on the same row (vertical sum) or
        /// column (horizontal sum) as its total becomes a candidate total, except the total itself
        /// and cells already totalling a committed sum in this orientation. Deviation is the parts'
        /// sum minus the total, so parts of 120 against a total of 100 give 20 and Wrong. Nothing
        /// is claimed here.
        /// </summary>
        private static List<Sum> ExtrapolateSum(AccumulativeResult accumulativeResult, Sum sum, List<List<AmountCell>> rowsOrColumns)
        {
            List<Sum> result = new List<Sum>();

            foreach (List<AmountCell> rowOrColumn in rowsOrColumns)
            {
                // Uses the same reversal rule as FindSumsInList, so parts come out in the order
                // that search used.
                List<AmountCell> cellsToUse = sum.Orientation.IsReadingDirection() ? rowOrColumn : Enumerable.Reverse(rowOrColumn).ToList();

                foreach (AmountCell cellToUse in cellsToUse)
                {
                    if (cellToUse == sum.Total)
                    {
                        continue;
                    }

                    if (sum.Orientation.IsVertical() && cellToUse.Row != sum.Total.Row)
                    {
                        continue;
                    } 
                    else if (sum.Orientation.IsVertical() == false && cellToUse.Column != sum.Total.Column)
                    {
                        continue;
                    }

                    // obviously skip finding sums of a total if this total is already part of a sum
                    if (accumulativeResult.Sums.Where(s => s.Total == cellToUse).Any(s => s.Orientation == sum.Orientation))
                    {
                        continue;
                    }

                    List<AmountCell> defaultSumParts = FindExpectedPartsForSum(accumulativeResult, cellsToUse, sum);

                    {
                        if (defaultSumParts.Count < MinNumberOfComponentsForExtrapolation)
                        {
                            continue;
                        }

                        decimal extrapolatedSum = defaultSumParts.Sum(part => part.Value);

                        result.Add(new Sum
                        {
                            Total = cellToUse,
                            Parts = defaultSumParts,
                            Extrapolated = true,
                            Wrong = extrapolatedSum != cellToUse.Value,
                            Deviation = extrapolatedSum - cellToUse.Value,
                            TotalOfTotals = sum.TotalOfTotals,
                            Orientation = sum.Orientation
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a sum's parts onto another list in one of two ways. For totals of totals, each
        /// original part is matched to the first cell whose vertical span (Up and Down) or
        /// horizontal span (Left and Right) overlaps it per CoordsOverlap, and parts with no match
        /// are left out. Otherwise every cell strictly between the outermost part and the total is
        /// taken. If any of those cells is already a total, the result is empty, which the caller
        /// rejects when the extrapolation minimum is positive.
        /// </summary>
        private static List<AmountCell> FindExpectedPartsForSum(AccumulativeResult accumulativeResult, List<AmountCell> rowOrColumn, Sum sum)
        {
            List<AmountCell> sumParts = new List<AmountCell>();

            if (sum.TotalOfTotals)
            {
                // Fill out the jump sums components, since these are not ordered visually.
                foreach (AmountCell part in sum.Parts)
                {
                    AmountCell cell = sum.Orientation == ReviewOrientation.Up || sum.Orientation == ReviewOrientation.Down 
                        ? rowOrColumn.FirstOrDefault(p => NumberUtils.CoordsOverlap(part.Rectangle.Top, part.Rectangle.Bottom, p.Rectangle.Top, p.Rectangle.Bottom, 0.5)) 
                        : rowOrColumn.FirstOrDefault(p => NumberUtils.CoordsOverlap(part.Rectangle.Left, part.Rectangle.Right, p.Rectangle.Left, p.Rectangle.Right, 0.5));

                    // This can be null if the part is the total line for example.
                    if (cell != null)
                    {
                        sumParts.Add(cell);
                    }
                }

                return sumParts;
            }
            else
            {
                switch (sum.Orientation)
                {
                    // Vertical cases test each cell's vertical midpoint, while horizontal cases
                    // test one edge: Right for Left and Left for Right. The bounds are exclusive.
                    case ReviewOrientation.Up:
                        float min1 = sum.Parts.Min(part => part.Rectangle.Top);
                        float max1 = sum.Total.Rectangle.Top;

                        sumParts = rowOrColumn.Where(c => c.Rectangle.MiddleY() > min1 && c.Rectangle.MiddleY() < max1).ToList();
                        break;
                    case ReviewOrientation.Down:
                        float min2 = sum.Total.Rectangle.Bottom;
                        float max2 = sum.Parts.Max(part => part.Rectangle.Bottom);

                        sumParts = rowOrColumn.Where(c => c.Rectangle.MiddleY() > min2 && c.Rectangle.MiddleY() < max2).ToList();
                        break;
                    case ReviewOrientation.Left:
                        float min3 = sum.Parts.Min(part => part.Rectangle.Left);
                        float max3 = sum.Total.Rectangle.Left;

                        sumParts = rowOrColumn.Where(c => c.Rectangle.Right > min3 && c.Rectangle.Right < max3).ToList();
                        break;
                    case ReviewOrientation.Right:
                        float min4 = sum.Total.Rectangle.Right;
                        float max4 = sum.Parts.Max(part => part.Rectangle.Right);

                        sumParts = rowOrColumn.Where(c => c.Rectangle.Left > min4 && c.Rectangle.Left < max4).ToList();
                        break;
                }

                if (sumParts.Any(p => accumulativeResult.UsedAsTotal.Contains(p)))
                {
                    return new List<AmountCell>();
                }

                return sumParts;
            }
        }

        #endregion

        #region Methods used by other services

        /// <summary>
        /// For each wrong sum, sets HasDeviation from InRangeOf with the summed parts and
        /// MaxDeviation; correct sums are left unchanged. Unlike SumsWithDeviation, there is no
        /// lower bound of 100 on the total here.
        /// </summary>
        private static void RefreshDeviationSums(IEnumerable<Sum> results)
        {
            foreach (Sum sum in results)
            {
                if (sum.Wrong)
                {
                    sum.HasDeviation = sum.Total.Value.InRangeOf(sum.Parts.Sum(part => part.Value), MaxDeviation);
                }
            }
        }

        #endregion
    }
}
