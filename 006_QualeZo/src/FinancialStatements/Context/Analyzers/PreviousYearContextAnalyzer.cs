using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.FinancialStatements.PreviousYear;
using QualeZo.Models.Settings;
using QualeZo.Utils;

namespace QualeZo.FinancialStatements.Context.Analyzers
{
    /// <summary>
    /// Matches the amounts of a current-year document with those of a prior-year document: an
    /// amount and a prior-year amount match when their row labels agree (within an edit distance)
    /// and they belong to the same fiscal year, the year both documents report. The match is
    /// correct when the two amounts are equal.
    /// </summary>
    public class PreviousYearContextAnalyzer
    {
        private readonly IContextGraph currentYearGraph;
        private readonly IContextGraph previousYearGraph;
        private readonly YearDetectionSettings yearDetectionSettings;

        public PreviousYearContextAnalyzer(IContextGraph currentYearGraph, IContextGraph previousYearGraph, YearDetectionSettings yearDetectionSettings)
        {
            this.currentYearGraph = currentYearGraph ?? throw new ArgumentNullException(nameof(currentYearGraph));
            this.previousYearGraph = previousYearGraph ?? throw new ArgumentNullException(nameof(previousYearGraph));
            this.yearDetectionSettings = yearDetectionSettings ?? new YearDetectionSettings();
        }

        /// <summary>
        /// One match per current-year amount that has a labelled prior-year counterpart of the same
        /// year; amounts without a year or label are skipped. With onlyCorrect, mismatches are left out.
        /// </summary>
        public List<YearMatch> FindAllMatches(bool onlyCorrect = false, int maxLabelEditDistance = 0)
        {
            var previousByYear = previousYearGraph.GetAllNodes()
                .Where(HasYearAndLabel)
                .GroupBy(context => context.Year)
                .ToDictionary(group => group.Key, group => group.ToList());
            var matches = new List<YearMatch>();
            foreach (AmountContext current in currentYearGraph.GetAllNodes().Where(HasYearAndLabel))
            {
                if (!previousByYear.TryGetValue(current.Year, out List<AmountContext> candidates))
                {
                    continue;
                }
                string label = Normalize(current.Label);
                AmountContext best = candidates
                    .Select(candidate => (candidate, distance: Normalize(candidate.Label).LevenshteinDistance(label)))
                    .Where(pair => pair.distance <= maxLabelEditDistance)
                    .OrderBy(pair => AmountsMatch(current.Amount, pair.candidate.Amount) ? 0 : 1)
                    .ThenBy(pair => pair.distance)
                    .Select(pair => pair.candidate)
                    .FirstOrDefault();
                if (best == null)
                {
                    continue;
                }
                bool correct = AmountsMatch(current.Amount, best.Amount);
                if (correct || !onlyCorrect)
                {
                    matches.Add(new YearMatch
                    {
                        Amount = current.Amount,
                        PyAmount = best.Amount,
                        Table = current.Table,
                        CurrentYearLocation = current.Location,
                        PreviousYearLocation = best.Location,
                        Correct = correct
                    });
                }
            }
            return matches;
        }

        /// <summary>
        /// Equal amounts match; with MatchDifferentScaleNumbers an amount also matches the same
        /// amount given in thousands (1,234,000 and 1,234).
        /// </summary>
        private bool AmountsMatch(decimal amount, decimal previousYearAmount)
        {
            return amount == previousYearAmount
                || yearDetectionSettings.MatchDifferentScaleNumbers && (amount == previousYearAmount * 1000 || amount * 1000 == previousYearAmount);
        }

        private static bool HasYearAndLabel(AmountContext context) => context.Year != 0 && !string.IsNullOrWhiteSpace(context.Label);

        private static string Normalize(string label) => label.RemoveSpecialCharactersAndLowerCase().Trim();
    }
}
