using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.Detectors;
using QualeZo.Utils;

namespace QualeZo.FinancialStatements.Context.Detectors.Year
{
    /// <summary>
    /// Implements a score based approach to year detection, where a year gets a score based on different criterias <br/>
    /// The scoring mechansim is based on a simplified binominal distribution B(p,n) where <br/>
    /// n = Number of trials, the highest number of amounts found for a single year <br/>
    /// p = Probability of success where, p = number of amounts found for a year / n<br/>
    /// This method will find the year within the file name and the year on the first page: <br/>
    /// For example, if the file name has a ‘2021’, We know the probability of this year being a FY 2021 year is high.<br/>
    /// Hence, height score is added to 2021 year. Similarly year on the first page adds a height base as the statement on the first page <br/>
    ///  usually contains CY and PY.<br/>
    /// - After scoring, the first pair of consecutive years among the scored years is taken as CY and PY, <br/>
    ///  otherwise the year with the highest score is taken as CY.<br/>
    /// </summary>
    public class YearDetectorScoreBased : YearDetector
    {
        protected override void DetermineDocumentYears(DetectedYears detectedYears, string documentName)
        {
            // Get year found in document name, search dates first
            int yearInDocumentName = FindYearInDocumentName(documentName);

            // Get year found on first page
            List<int> yearOnFirstPage =  FindYearOnFirstPage();

            // Grouping all the found years found on the pages
            var groupedByYear = contextGraph.GetAllNodes().GroupBy(c => c.Year).OrderByDescending(c => c.Count()).ToList();

            // Remove 0 year from the group if present
            groupedByYear.RemoveAll(y => y.Key == 0);
            // Nothing is assigned when no non-zero year was found, so detectedYears keeps whatever
            // values it already held.
            if (groupedByYear?.Count > 0)
            {
                // Ordering by descending score means the pair search below prefers pairs that
                // involve the strongest candidates.
                List<ScoredYear> scoreOrderedYears = CalculateScores(yearInDocumentName, yearOnFirstPage, groupedByYear).OrderByDescending(s => s.Score).ToList();

                // This for loop will search for the following conditions of consecutive years
                // Year new++ && Year old == forming pair
                // Year new-- && Year old == forming pair
                // This logic is a safeguard to detect if the current year detected is FY or FY+1
                for (int i = 0; i < scoreOrderedYears.Count - 1; i++)
                {
                    for (int j = i + 1; j < scoreOrderedYears.Count; j++)
                    {
                        // A lower-scored year that is one less than a higher-scored one makes the
                        // higher one CY, e.g. scores 2022, 2021 give CY 2022 and PY 2021.
                        if (scoreOrderedYears[i].Year == scoreOrderedYears[j].Year + 1)
                        {
                            detectedYears.CurrentYear = scoreOrderedYears[i].Year;
                            detectedYears.PreviousYear = scoreOrderedYears[j].Year;
                            return;
                        }

                        // A better-scored year may still be the prior year, e.g. 2021 scored above
                        // 2022 gives PY 2021 and CY 2022.
                        if (scoreOrderedYears[i].Year == scoreOrderedYears[j].Year - 1)
                        {
                            detectedYears.PreviousYear = scoreOrderedYears[i].Year;
                            detectedYears.CurrentYear = scoreOrderedYears[j].Year;
                            return;
                        }
                    }
                }

                // If none of the condition matches the first year which the highest score is set as FY year. 
                if (scoreOrderedYears.Count > 0)
                {
                    // Fallback operation
                    {
                        // With no consecutive pair, PY is assumed to be the year before the
                        // top-scored CY.
                        detectedYears.CurrentYear = scoreOrderedYears.First().Year;
                        detectedYears.PreviousYear = scoreOrderedYears.First().Year - 1;
                        {
                            return;
                        }
                    }
                }
                // Reached only when every year was filtered out by the amount count or the
                // threshold.
                detectedYears.CurrentYear = 0;
                detectedYears.PreviousYear = 0;
            }
        }

        /// <summary>
        /// Method which in calculates and adds score to year found on the document. <br/>
        /// 1. Score is computed via a simplified binominal distribution described in the class definition. <br/>
        /// 2. Score is added if the year of a given match is found in the document name (FY2023_annual_report) - .This year is given higher weitage along with year found on first page <br/>
        /// 3. Score is added if the year of a given match is found in the first page (its highly possible that statement page would have CY and PY and hence this factor is added to scoring) <br/>
        /// 4. If the score of a given year is above a certain threshold this year is added to the list of candidates <br/>
        /// </summary>
        /// <param name="yearInDocumentName">Variable which holds year found in document name</param>
        /// <param name="yearOnFirstPage">Variable which holds all the years found on the first page</param>
        /// <param name="groupedByYear">Variable which holds grouped year (key = year found and list = amounts found on that year)</param>
        private List<ScoredYear> CalculateScores(int yearInDocumentName, List<int> yearOnFirstPage, List<IGrouping<int, AmountContext>> groupedByYear)
        {
            var out_years = new List<ScoredYear>();

            // For simplified Binominal distribution. the Value of p has to be less than or equal to 1. Hence n = No of trails = Maximum amounts found covering all years. 
            var n = groupedByYear.Max(g => g.Count());
            
            foreach (var amountsForYear in groupedByYear)
            {
                // Years with two or fewer amounts are ignored, so stray dates cannot become
                // candidates.
                if (amountsForYear.Count() > 2)
                {
                    // p falls in (0,1], e.g. 30 amounts for a year against a maximum of 40 gives
                    // 0.75.
                    double p = (double)amountsForYear.Count() / n;
                    var scored_y = new ScoredYear { Year = amountsForYear.Key, Score = p };

                    if (scored_y.Year == yearInDocumentName)
                    {
                        // The coefficient multiplies the base score, so a coefficient of 1 doubles
                        // it, e.g. 0.75 becomes 1.5.
                        scored_y.Score += scored_y.Score * yearDetectionSettings.FoundInDocumentNameCoefficient;
                    }

                    if (yearOnFirstPage.Contains(scored_y.Year))
                    {
                        // This applies after the file-name boost, so a year matching both sources
                        // is multiplied twice.
                        scored_y.Score += scored_y.Score * yearDetectionSettings.FoundOnFirstPageCoefficient;
                    }

                    // The comparison is strict, so a score equal to the threshold is dropped.
                    if (scored_y.Score > yearDetectionSettings.MinimumThreshold)
                    {
                        out_years.Add(scored_y);
                    }
                }
            }
            return out_years;
        }

        /// <summary>
        /// Method to find year from the document name
        /// </summary>
        int FindYearInDocumentName(string documentName)
        {
            try
            {
                //search for written month first
                //if no dates found, just parse a year
                DateIndex.TryParseWrittenMonthString(documentName, out var dateFromDocName, CultureInfo.CurrentCulture, false);
                // A default DateTime means no written month date was parsed, so a bare year is
                // tried next.
                if (dateFromDocName!=default)
                {
                    return dateFromDocName.Year;
                } 

                // if the above fails then parse a year from the text
                foreach (var year in DateUtils.ParseYearInText(documentName))
                {
                    // this will ensure that when tax year is mentione 10/08 the year has to be more tan 1000
                    if (DateUtils.WithinValidYearRange(year)) 
                    { 
                        // The first in-range year in the text wins, and any later years are
                        // ignored.
                        return year;
                    }                  
                }
            }
            catch (Exception e)
            {
                // Parse errors are logged and swallowed, so the caller gets 0, the same as no year
                // found.
                CoreGlobals.Logger.Error($"YearDetectorScoreBased error in FindYearInDocumentName ", e);
            }
            return 0;
        }

        /// <summary>
        /// Method to find year in the first page
        /// </summary>
        List<int> FindYearOnFirstPage()
        {

            // We cant be sure that all documents occur the index json
            // first index by page is page 0, we dont want to go further
            List<int> yearOnFirstPage = new List<int>();
            // Index 1 is treated as the first page, and index 0 is skipped.
            if(dateIndexByPage.Length > 1)
            {
                if (dateIndexByPage[1]?.Values?.Count>0)
                {
                    // check first page first
                    foreach (var l in dateIndexByPage[1].Values)
                    {
                        // Every date on the page adds its year, so duplicates are possible; only
                        // Contains is used on the list.
                        yearOnFirstPage.Add(l.Year);
                    }
                }
            }

            if (amountIndexByPage.Length > 1 && amountIndexByPage[1]?.IndexedLocations != null)
            {
                foreach (IndexedLocation l in amountIndexByPage[1]?.IndexedLocations)
                {
                    // A failed parse leaves 0, which the range check rejects.
                    decimal.TryParse(l.Text, out var year);
                    if (DateUtils.WithinValidYearRange(year)) // this will ensure that when tax year is mentione 10/08 the year has to be morr tan 1000
                    {
                        // Numbers that look like years in the amount index also count as
                        // first-page years, because column headers such as 2022 are indexed as
                        // amounts.
                        yearOnFirstPage.Add((int)year);
                    }
                }
            }

            return yearOnFirstPage;
        }
    }

    public sealed class YearLocation
    {
        public DateTime YearDate { get; set; }
        public int RowOrColumn { get; set; }
        public RectangleF Location { get; set; }
        public int PageNumber { get; set; }
    }
}
