/*
 * Locates a report's primary statements by tying table totals together across pages, and does all
 * the work inside the constructor. Sums are gathered per page from the context graph. A balance
 * sheet candidate is a pair of equal current-year totals matched by a pair of equal previous-year
 * totals on the same rows. Each balance then drives a search of nearby pages, in order, for
 * changes in equity, then income, then comprehensive income, plus cash flow, each linked to an
 * earlier statement through amounts found in its sum trees. The combinations are scored and the
 * best set is kept separately for the company and consolidated parts, with note assignments
 * swapped when only a company set is found.
 */
using QualeZo.FinancialStatements.Context.Detectors.Statements;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.Models;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.FinancialStatements.Context.Detectors
{
    public class StatementDetector
    {
        /// <summary>
        /// Half-width of the page window searched around a balance sheet; pages strictly closer
        /// than this to the balance page are kept.
        /// </summary>
        private readonly int MAX_STATEMENT_PAGES = 10;
        private readonly IContextGraph contextGraph;
        /// <summary>
        /// Stays null when the constructor returns early or no balance candidate lies before the
        /// consolidated notes.
        /// </summary>
        public StatementSet ConsolidatedStatements { get; private set; }
        /// <summary>
        /// Null when no company notes exist, no candidate lies between the two note start pages, or
        /// the sets were swapped into ConsolidatedStatements.
        /// </summary>
        public StatementSet CompanyStatements { get; private set; }

        public StatementDetector(IContextGraph contextGraph)
        {
            this.contextGraph = contextGraph;

            // Fewer than four consolidated notes ends detection here, leaving both statement sets
            // null.
            if (contextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes is null || !contextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes.Any() || contextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes.Count < 4)
            {
                return;
            }

            Dictionary<int, List<Sum>> sumsByPage = GetSumsByPage();
            List<Balance> balanceCandidates = FindBalanceCandidates(sumsByPage);

            // Company candidates must lie strictly between the consolidated notes start page and
            // the company notes start page; without company notes the set is empty.
            IEnumerable<Balance> companyBalanceCandidates = contextGraph.NoteDetector.DetectedNotes.CompanyNotes is not null && contextGraph.NoteDetector.DetectedNotes.CompanyNotes.Any()
                ? balanceCandidates.Where(balance => balance.PageNumber > contextGraph.NoteDetector.DetectedNotes.ConsolidatedNotesStartPage && balance.PageNumber < contextGraph.NoteDetector.DetectedNotes.CompanyNotesStartPage)
                : Enumerable.Empty<Balance>();
            // Consolidated candidates must lie on a page before the consolidated notes start page.
            IEnumerable<Balance> consolidatedBalanceCandidates = balanceCandidates.Where(balance => balance.PageNumber > 0 && balance.PageNumber < contextGraph.NoteDetector.DetectedNotes.ConsolidatedNotesStartPage);

            CompanyStatements = FindStatements(companyBalanceCandidates, sumsByPage);
            ConsolidatedStatements = FindStatements(consolidatedBalanceCandidates, sumsByPage);

            // When only a company balance was found, it is treated as the consolidated one and the
            // company notes are moved over to match, leaving the company notes empty.
            if (ConsolidatedStatements?.Balance == null && CompanyStatements?.Balance != null)
            {
                ConsolidatedStatements = CompanyStatements;
                CompanyStatements = null;
                contextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes = contextGraph.NoteDetector.DetectedNotes.CompanyNotes;
                contextGraph.NoteDetector.DetectedNotes.CompanyNotes = new Dictionary<int, List<Note>>();
            }
        }

        /// <summary>
        /// Fills the candidate tree for each balance in place, then picks one set; returns null
        /// when there are no balance candidates.
        /// </summary>
        private StatementSet FindStatements(IEnumerable<Balance> balanceCandidates, Dictionary<int, List<Sum>> sumsByPage)
        {
            foreach (Balance balance in balanceCandidates)
            {
                // Limits the search to the window around the balance, e.g. balance page 20 keeps
                // pages 11 to 29.
                Dictionary<int, List<Sum>> searchedSumsByPage = KeepSumsInBalanceRange(sumsByPage, balance.PageNumber);
                // Each later search excludes the pages already used by the statements it hangs
                // from, so no two statements of one chain share a page.
                balance.EquityCandidates = FindChangesInEquity(balance, FilterPages(searchedSumsByPage, balance.PageNumber));
                foreach (Equity equity in balance.EquityCandidates)
                {
                    equity.IncomeCandidates = FindIncome(equity, FilterPages(searchedSumsByPage, balance.PageNumber, equity.PageNumber));
                    foreach (Income income in equity.IncomeCandidates)
                    {
                        income.ComprehensiveIncomeCandidates = FindComprehensiveIncome(income, FilterPages(searchedSumsByPage, balance.PageNumber, equity.PageNumber, income.PageNumber));
                    }
                }
                // Cash flow is linked to the balance alone, so it only excludes the balance page;
                // FindStatementSet later drops it from any set that already uses its page.
                balance.CashFlowCandidates = FindCashFlow(balance, FilterPages(searchedSumsByPage, balance.PageNumber));
            }

            // The second sort is stable, so the latest balance page wins and the score only breaks
            // ties between sets on the same page.
            return FindStatementSet(balanceCandidates).OrderByDescending(statements => statements.GetScore()).ToList().OrderByDescending(statements => statements.Balance.PageNumber).FirstOrDefault();
        }

        /// <summary>
        /// Builds, per balance, every chain of balance, balance plus equity, plus income, plus
        /// comprehensive income as separate sets, and keeps the best valid one.
        /// </summary>
        private List<StatementSet> FindStatementSet(IEnumerable<Balance> balanceCandidates)
        {
            List<StatementSet> statements = new();

            foreach (Balance balance in balanceCandidates)
            {
                List<StatementSet> groups = new();

                StatementSet BSStatements = new()
                {
                    Balance = balance
                };
                groups.Add(BSStatements);

                foreach (Equity equity in balance.EquityCandidates)
                {
                    // A candidate on a page already held by the set is skipped, so each statement
                    // in a set sits on its own page.
                    if (!BSStatements.PageInStatements(equity.PageNumber))
                    {
                        // Copy gives each deeper level its own set, so adding a statement does not
                        // alter the shorter chain already in groups.
                        StatementSet EQStatements = BSStatements.Copy();
                        EQStatements.Equity = equity;
                        groups.Add(EQStatements);

                        foreach (Income income in equity.IncomeCandidates)
                        {
                            if (!EQStatements.PageInStatements(income.PageNumber))
                            {
                                StatementSet IncomeStatements = EQStatements.Copy();
                                IncomeStatements.Income = income;
                                groups.Add(IncomeStatements);

                                foreach (ComprehensiveIncome cy in income.ComprehensiveIncomeCandidates)
                                {
                                    if (!IncomeStatements.PageInStatements(cy.PageNumber))
                                    {
                                        StatementSet CIStatements = IncomeStatements.Copy();
                                        CIStatements.ComprehensiveIncome = cy;
                                        groups.Add(CIStatements);
                                    }
                                }
                            }
                        }
                    }
                }

                // Every cash flow candidate is tried on every set; a later candidate overwrites an
                // earlier one, so the last one whose page is free stays.
                foreach (CashFlow cashflow in balance.CashFlowCandidates)
                {
                    foreach (StatementSet group in groups)
                    {
                        if (!group.PageInStatements(cashflow.PageNumber))
                        {
                            group.CashFlow = cashflow;
                        }
                    }
                }

                // The balance-only set has no income or comprehensive income, so it always passes
                // validation and First always finds a set.
                statements.Add(groups.Where(StatementsAreValid).OrderByDescending(c => c.GetScore()).First());
            }

            return statements;
        }

        /// <summary>
        /// Sets lacking income or cash flow pass without checks.
        /// </summary>
        private bool StatementsAreValid(StatementSet statements)
        {
            // Income is accepted only when at least one possible current-year total and one
            // possible previous-year total each appear as a non-total part in the matching cash
            // flow total's sum tree.
            if (statements.Income is not null && statements.CashFlow is not null)
            {
                if (!statements.Income.PossibleTotalCY.Any(cy =>
                {
                    return FindAmountInSumTree(cy.Amount, statements.CashFlow.TotalCY.TotalOfSum, true) != null;
                }))
                {
                    return false;
                }
                if (!statements.Income.PossibleTotalPY.Any(py =>
                {
                    return FindAmountInSumTree(py.Amount, statements.CashFlow.TotalPY.TotalOfSum, true) != null;
                }))
                {
                    return false;
                }
            }
            if (statements.ComprehensiveIncome is not null && statements.CashFlow is not null)
            {
                if (statements.ComprehensiveIncome.PossibleTotalCY.Any(cy =>
                {
                    return FindAmountInSumTree(cy.Amount, statements.CashFlow.TotalCY.TotalOfSum, true) != null;
                }))
                {
                    return false;
                }
                if (statements.ComprehensiveIncome.PossibleTotalPY.Any(py =>
                {
                    return FindAmountInSumTree(py.Amount, statements.CashFlow.TotalPY.TotalOfSum, true) != null;
                }))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns at most one balance per page or page pair, trying a page alone, then the next
        /// page alone, then both pages together.
        /// </summary>
        private List<Balance> FindBalanceCandidates(Dictionary<int, List<Sum>> sumsByPage)
        {
            List<Balance> results = new();

            // Only the keys matter here: the pages holding sums, sorted ascending.
            List<int> orderedPages = sumsByPage.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Where(sum =>
            {
                return !contextGraph.GetContext(sum.Total).IsPart;
            }).GroupBy(sum =>
            {
                return new { sum.Total.Value, contextGraph.GetContext(sum.Total).Year };
            })).Keys.OrderBy(i => i).ToList();

            for (int i = 0; i < orderedPages.Count; i++)
            {
                IEnumerable<(int Year, List<Sum> Group)> yearGroups = GetTotalYearGroupsForSums(sumsByPage[orderedPages[i]]);
                Balance balance = FindBalanceInGroups(orderedPages[i], 0, yearGroups);

                if (balance != null)
                {
                    results.Add(balance);
                    continue;
                }

                // A page without a balance is paired only with the directly following page;
                // otherwise it is dropped.
                if (i + 1 < orderedPages.Count && orderedPages[i + 1] == orderedPages[i] + 1)
                {
                    IEnumerable<(int Year, List<Sum> Group)> nextYearGroups = GetTotalYearGroupsForSums(sumsByPage[orderedPages[i + 1]]);
                    Balance nextBalance = FindBalanceInGroups(orderedPages[i + 1], 0, nextYearGroups);

                    if (nextBalance != null)
                    {
                        results.Add(nextBalance);
                        // Skips the next page since it already produced a balance.
                        i++;
                        continue;
                    }

                    // Sums of both pages are grouped together so a balance split across a page
                    // break can pair its totals, with the second page kept in SecondPageNumber.
                    IEnumerable<(int Year, List<Sum> Group)> combinedYearGroups = GetTotalYearGroupsForSums(sumsByPage[orderedPages[i]].Concat(sumsByPage[orderedPages[i + 1]]));
                    Balance combinedBalance = FindBalanceInGroups(orderedPages[i], orderedPages[i + 1], combinedYearGroups);
                    if (combinedBalance != null)
                    {
                        results.Add(combinedBalance);
                        i++;
                        continue;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Groups non-part sums by total value and year, so a group of two holds two equal totals
        /// of one year, such as assets and liabilities.
        /// </summary>
        private IEnumerable<(int Year, List<Sum> Group)> GetTotalYearGroupsForSums(IEnumerable<Sum> sums)
        {
            return sums.Where(sum =>
            {
                return !contextGraph.GetContext(sum.Total).IsPart;
            }).GroupBy(sum =>
            {
                return new { sum.Total.Value, contextGraph.GetContext(sum.Total).Year };
            }).Select(group =>
            {
                return (group.Key.Year, group.ToList());
            });
        }

        private Balance FindBalanceInGroups(int page, int secondPage, IEnumerable<(int Year, List<Sum> Group)> groups)
        {
            // A balance needs exactly two equal totals in the current year.
            IEnumerable<(int Year, List<Sum> Group)> cyBalanceGroups = groups.Where(group => group.Group.Count == 2 && group.Year == contextGraph.DetectedYears.CurrentYear);
            // A previous-year group also needs the sum with the largest Top to be flagged as a
            // total of totals.
            IEnumerable<(int Year, List<Sum> Group)> pyBalanceGroups = groups.Where(group => group.Group.Count == 2 && group.Year == contextGraph.DetectedYears.PreviousYear && group.Group.OrderByDescending(sum => sum.Total.Rectangle.Top).First().TotalOfTotals);

            if (cyBalanceGroups is null || pyBalanceGroups is null)
            {
                return null;
            }

            // The first current-year pair whose totals each overlap vertically with a total of
            // some previous-year pair forms the balance; the remaining pairs are not tried.
            foreach ((int Year, List<Sum> Group) cy in cyBalanceGroups)
            {
                List<Sum> cyBalanceGroup = cy.Group;
                (int Year, List<Sum> Group) matchingYPy = pyBalanceGroups.FirstOrDefault(pyGroup =>
                {
                    return cyBalanceGroup.All(cyBalanceSum =>
                    {
                        return pyGroup.Group.Any(pyBalanceSum =>
                        {
                            return NumberUtils.CoordsOverlap(
                                cyBalanceSum.Total.Rectangle.Top,
                                cyBalanceSum.Total.Rectangle.Bottom,
                                pyBalanceSum.Total.Rectangle.Top,
                                pyBalanceSum.Total.Rectangle.Bottom);
                        });
                    });
                });

                if (matchingYPy.Group != null)
                {
                    // Right edges more than 50 apart mean the two totals sit side by side, e.g.
                    // 300 and 560 differ by 260, so assets is the leftmost; otherwise assets is
                    // the topmost.
                    bool isTwoColumn = Math.Abs(cyBalanceGroup.First().Total.Rectangle.Right - cyBalanceGroup.Last().Total.Rectangle.Right) > 50f;
                    Func<RectangleF, float> orderFunction = rect => isTwoColumn ? rect.Right : rect.Top;

                    return new Balance
                    {
                        PageNumber = page,
                        SecondPageNumber = secondPage,
                        AssetsCY = cyBalanceGroup.OrderBy(sum => orderFunction(sum.Total.Rectangle)).First(),
                        AssetsPY = matchingYPy.Group.OrderBy(sum => orderFunction(sum.Total.Rectangle)).First(),
                        LiabilitiesCY = cyBalanceGroup.OrderBy(sum => orderFunction(sum.Total.Rectangle)).Last(),
                        LiabilitiesPY = matchingYPy.Group.OrderBy(sum => orderFunction(sum.Total.Rectangle)).Last(),
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Yields at most one equity candidate per page, from the first non-part sum on it whose
        /// total appears in the current-year liabilities tree.
        /// </summary>
        private List<Equity> FindChangesInEquity(Balance balance, Dictionary<int, List<Sum>> sumsByPage)
        {
            List<Equity> results = new();

            foreach (KeyValuePair<int, List<Sum>> sumPage in sumsByPage)
            {
                AmountContext candidate = null;
                AmountContext candidatePY = null;
                foreach (Sum sum in sumPage.Value)
                {
                    AmountContext context = contextGraph.GetContext(sum.Total);
                    if (!context.IsPart && FindAmountInSumTree(context.Amount, balance.LiabilitiesCY) != null)
                    {
                        AmountContext firstAmount = GetFirstAmountInColumn(context);
                        AmountContext firstPart = GetFirstPartInSum(sum);

                        // The previous-year total is taken from the first cell of the same column,
                        // else from the topmost part of the sum, whichever appears in the
                        // previous-year liabilities tree; if neither does it stays null.
                        if (FindAmountInSumTree(firstAmount.Amount, balance.LiabilitiesPY) != null)
                        {
                            candidatePY = firstAmount;
                        }
                        else if (FindAmountInSumTree(firstPart.Amount, balance.LiabilitiesPY) != null)
                        {
                            candidatePY = firstPart;
                        }

                        candidate = context;
                        break;
                    }
                }

                if (candidate is not null)
                {
                    results.Add(new Equity
                    {
                        PageNumber = sumPage.Key,
                        TotalCY = candidate,
                        TotalPY = candidatePY,
                    });
                }
            }



            return results;
        }

        /// <summary>
        /// A page qualifies when it has a current-year non-part total found as a non-total part of
        /// the current-year assets tree and a previous-year total found likewise in the
        /// previous-year assets tree; the first of each is kept.
        /// </summary>
        private List<CashFlow> FindCashFlow(Balance balance, Dictionary<int, List<Sum>> sumsByPage)
        {
            List<CashFlow> results = new();

            foreach (KeyValuePair<int, List<Sum>> sumPage in sumsByPage)
            {
                List<AmountContext> candidates = new();
                List<AmountContext> candidatesPY = new();

                foreach (Sum sum in sumPage.Value)
                {
                    AmountContext context = contextGraph.GetContext(sum.Total);

                    if (!context.IsPart)
                    {
                        if (context.Year == contextGraph.DetectedYears.CurrentYear &&
                            FindAmountInSumTree(context.Amount, balance.AssetsCY, true) != null)
                        {
                            candidates.Add(context);
                        }

                        if (context.Year == contextGraph.DetectedYears.PreviousYear &&
                            FindAmountInSumTree(context.Amount, balance.AssetsPY, true) != null)
                        {
                            candidatesPY.Add(context);
                        }
                    }
                }

                if (candidates.Any() && candidatesPY.Any())
                {
                    results.Add(new CashFlow
                    {
                        PageNumber = sumPage.Key,
                        TotalCY = candidates.First(),
                        TotalPY = candidatesPY.First()
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Checks every cell of every sum, not only totals, and keeps amounts that also occur in
        /// the same table as the equity totals.
        /// </summary>
        private List<Income> FindIncome(Equity equity, Dictionary<int, List<Sum>> sumsByPage)
        {
            List<Income> results = new();

            foreach (KeyValuePair<int, List<Sum>> sumPage in sumsByPage)
            {
                HashSet<AmountContext> cyCandidates = new();
                HashSet<AmountContext> pyCandidates = new();

                foreach (Sum sum in sumPage.Value)
                {
                    IEnumerable<AmountContext> amountsOfTotalAndParts = sum.GetTotalAndParts().Select(cell => contextGraph.GetContext(cell));

                    foreach (AmountContext possibleTotalContextAmount in amountsOfTotalAndParts)
                    {
                        if (possibleTotalContextAmount.Year == contextGraph.DetectedYears.CurrentYear)
                        {
                            // An amount qualifies when any context sharing its value lies in the
                            // equity statement's table.
                            if (contextGraph.SameAmountContextGroups[possibleTotalContextAmount.Amount].FirstOrDefault(c => c.Cell.Table == equity.TotalCY.Cell.Table) != null)
                            {
                                cyCandidates.Add(possibleTotalContextAmount);
                            }
                        }
                        // Without a previous-year equity total no previous-year candidate can
                        // arise, so that equity never yields an income candidate.
                        if (possibleTotalContextAmount.Year == contextGraph.DetectedYears.PreviousYear && equity.TotalPY != null)
                        {
                            if (contextGraph.SameAmountContextGroups[possibleTotalContextAmount.Amount].FirstOrDefault(c => c.Cell.Table == equity.TotalPY.Cell.Table) != null)
                            {
                                pyCandidates.Add(possibleTotalContextAmount);
                            }
                        }
                    }
                }

                // A page needs candidates for both years; the sets remove duplicate contexts
                // across sums.
                if (cyCandidates.Any() && pyCandidates.Any())
                {
                    results.Add(new Income
                    {
                        PageNumber = sumPage.Key,
                        PossibleTotalCY = cyCandidates.ToList(),
                        PossibleTotalPY = pyCandidates.ToList()
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Keeps a sum total when the first cell of its column equals one of the income's possible
        /// totals of the same year, linking the statement to income through its opening line.
        /// </summary>
        private List<ComprehensiveIncome> FindComprehensiveIncome(Income income, Dictionary<int, List<Sum>> sumsByPage)
        {
            List<ComprehensiveIncome> results = new();

            foreach (KeyValuePair<int, List<Sum>> sumPage in sumsByPage)
            {
                List<AmountContext> cyCandidates = new();
                List<AmountContext> pyCandidates = new();

                foreach (Sum sum in sumPage.Value)
                {
                    AmountContext sumContext = contextGraph.GetContext(sum.Total);
                    AmountContext firstAmount = GetFirstAmountInColumn(sumContext);

                    if (sumContext.Year == contextGraph.DetectedYears.CurrentYear && income.PossibleTotalCY.Any(incomeCY => firstAmount.Amount == incomeCY.Amount))
                    {
                        cyCandidates.Add(sumContext);
                    }
                    if (sumContext.Year == contextGraph.DetectedYears.PreviousYear && income.PossibleTotalPY.Any(incomePY => firstAmount.Amount == incomePY.Amount))
                    {
                        pyCandidates.Add(sumContext);
                    }
                }

                // Both years must match on the page for it to count.
                if (cyCandidates.Any() && pyCandidates.Any())
                {
                    results.Add(new ComprehensiveIncome
                    {
                        PageNumber = sumPage.Key,
                        PossibleTotalCY = cyCandidates.ToList(),
                        PossibleTotalPY = pyCandidates.ToList()
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Walks a sum and its nested sub-totals breadth-first looking for a part equal to amount.
        /// When a part that is itself a total is found, it is queued and the search continues
        /// inside its own sum for the same amount. The loop is capped
        /// at 1000 passes so a cyclic sum graph cannot spin forever. Returns null when nothing
        /// matches.
        /// </summary>
        private AmountContext FindAmountInSumTree(decimal amount, Sum sum, bool cannotBeTotal = false)
        {
            // Queue of parts that are themselves totals, with maySumOfSumsIndex pointing at the
            // one whose sum is searched next.
            List<AmountContext> maySumOfSums = new();

            int maySumOfSumsIndex = 0;
            int i = 0;
            do
            {
                i++;

                IEnumerable<AmountContext> parts = sum.Parts.Select(p => contextGraph.GetContext(p));

                // Only the first part equal to amount is checked; if it is a total while
                // cannotBeTotal is set, later equal parts of the same sum are not tried.
                AmountContext amountContextMatchFound = parts.FirstOrDefault(part => part.Amount == amount);
                if (amountContextMatchFound is not null)
                {
                    if (!cannotBeTotal || (cannotBeTotal && !amountContextMatchFound.IsTotal))
                    {
                        return amountContextMatchFound;
                    }
                }

                if (parts is not null && parts.Any(pc => pc.IsTotal))
                {
                    // The first sub-totals found fill the queue and the index stays at 0, so the
                    // next pass searches the first of them.
                    if (maySumOfSums.Count == 0)
                    {
                        maySumOfSums.AddRange(parts.Where(pc => pc.IsTotal));
                    }
                    else
                    {
                        // Later sub-totals are inserted right after the current entry, so they are
                        // visited before the entries queued earlier.
                        maySumOfSumsIndex++;
                        maySumOfSums.InsertRange(maySumOfSumsIndex, parts.Where(pc => pc.IsTotal));
                    }
                }
                else
                {
                    // A sum without sub-totals moves on to the next queued entry; if the starting
                    // sum has none, the index passes the empty queue and the loop ends.
                    maySumOfSumsIndex++;
                }

                if (maySumOfSums.Count > maySumOfSumsIndex)
                {
                    sum = maySumOfSums[maySumOfSumsIndex].TotalOfSum;
                }
            } while (i < 1000 && maySumOfSumsIndex < maySumOfSums.Count);

            return null;
        }

        /// <summary>
        /// Returns the context of the cell in the lowest row of the same column.
        /// </summary>
        private AmountContext GetFirstAmountInColumn(AmountContext context)
        {
            return contextGraph.GetContext(context.Cell.Table.Columns[context.Cell.Column].Cells.OrderBy(cell => cell.Row).First() as AmountCell);
        }

        /// <summary>
        /// Returns the topmost part of the sum by rectangle Top.
        /// </summary>
        private AmountContext GetFirstPartInSum(Sum sum)
        {
            return contextGraph.GetContext(sum.Parts.OrderBy(p => p.Rectangle.Top).First());
        }

        /// <summary>
        /// Collects, for each page in the inclusive range, the sums of its tables that have entries
        /// in SumsByTable.
        /// </summary>
        private Dictionary<int, List<Sum>> GetSumsByPage(int minPage, int maxPage)
        {
            Dictionary<int, List<Sum>> sumsByPage = new();

            foreach (KeyValuePair<int, List<Table>> tablesPage in contextGraph.TablesByPage)
            {
                if (tablesPage.Key >= minPage && tablesPage.Key <= maxPage)
                {
                    foreach (Table table in tablesPage.Value.Where(table => contextGraph.SumsByTable.ContainsKey(table)))
                    {
                        sumsByPage.UpsertRange(tablesPage.Key, contextGraph.SumsByTable[table]);
                    }
                }
            }

            return sumsByPage;
        }

        private Dictionary<int, List<Sum>> GetSumsByPage()
        {
            // Lower bound 1 leaves out any page numbered zero or below.
            return GetSumsByPage(1, int.MaxValue);
        }

        private Dictionary<int, List<Sum>> KeepSumsInBalanceRange(Dictionary<int, List<Sum>> sumsByPage, int balancePage)
        {
            Dictionary<int, List<Sum>> results = new();

            foreach (KeyValuePair<int, List<Sum>> kvp in sumsByPage)
            {
                // Both bounds are exclusive, so the window spans 2 × MAX_STATEMENT_PAGES − 1
                // pages.
                if (kvp.Key > balancePage - MAX_STATEMENT_PAGES && kvp.Key < balancePage + MAX_STATEMENT_PAGES)
                {
                    results.Add(kvp.Key, kvp.Value);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns a new dictionary without the given pages; the sum lists themselves are shared
        /// with the input.
        /// </summary>
        private Dictionary<int, List<Sum>> FilterPages(Dictionary<int, List<Sum>> sumsByPage, params int[] pages)
        {
            return sumsByPage.Where(kvp => !pages.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }
    }
}
