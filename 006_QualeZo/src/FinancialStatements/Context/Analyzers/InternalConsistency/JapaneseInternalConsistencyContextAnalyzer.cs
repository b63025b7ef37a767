using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Models;
using QualeZo.Utils;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    /// <summary>
    /// Narrows note sections by how close their table label is to the label of the amount's table,
    /// instead of by note number alone.
    /// </summary>
    public class JapaneseInternalConsistencyContextAnalyzer : InternalConsistencyContextAnalyzer
    {
        // When the Levenshtein distance of an empty string candidate is computed, we'll get a value of -1
        // Arguably, we don't want to treat this case as a match.
        private static int LevenshteinDistanceEmptyStringResult = -1;

        /// <summary>
        /// Results build up over every cited note. A match with both amount and label takes
        /// precedence, but only while nothing has been found yet.
        /// </summary>
        protected override List<IndexedLocation> FindNoteMatchesForContext(Dictionary<int, List<Note>> notes, AmountContext context, decimal amount)
        {
            List<IndexedLocation> result = new List<IndexedLocation>();

            if (context.Notes == null || !context.Notes.Any())
            {
                return result;
            } 

            foreach (int noteNumber in context.Notes)
            {
                // A table without a label gives a null label here; the ContainsKey check below
                // then sends it to the broad search.
                string tableLabel = noteDetector.TableLabels.ContainsKey(context.Table) ? noteDetector.TableLabels[context.Table] : null;
                if (notes.ContainsKey(noteNumber) && noteDetector.TableLabels.ContainsKey(context.Table))
                {
                    var possibleMatches = notes[noteNumber]
                        .Where(n => {
                            int distance = StringUtils.LevenshteinDistance(n.TableLabel, tableLabel);
                            // A section counts as relevant only when its edit distance is below
                            // the configured limit, and the -1 returned for an empty string is
                            // excluded.
                            return distance < noteDetector.Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > LevenshteinDistanceEmptyStringResult;
                        }).ToList();

                    // Try to find section matches with same amount and same AmountLabel
                    possibleMatches.ForEach(noteSection => noteSection.AmountsInNote.ForEach(iv => { 
                        // Here signs are ignored on both sides, so -500 and 500 are equal.
                        if (Math.Abs(iv.Value) == Math.Abs(amount) && noteDetector.IsAmountLabelMatching(context, iv)) 
                        {
                            result.Add(iv.IndexedLocation);
                        }
                    }));

                    // If no section matches with same amount and same label were found, match on amount only
                    if (!result.Any())
                    {
                        possibleMatches.ForEach(noteSection => noteSection.AmountsInNote.ForEach(iv => { 
                            if (Math.Abs(iv.Value) == Math.Abs(amount)) 
                            {
                                result.Add(iv.IndexedLocation);
                            }
                        }));
                    }
                }
                // No relevant note label matching between amount and notes, so try a broad search
                else if (notes.Any(n => n.Value.Any(v => v.TableLabel.Equals(tableLabel))))
                {
                    var possibleMatches = notes.SelectMany(n => n.Value).Where(n => {
                        int distance = StringUtils.LevenshteinDistance(n.TableLabel, tableLabel);
                        return distance < noteDetector.Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > LevenshteinDistanceEmptyStringResult;
                    }).ToList();


                    // Try to find section matches with same amount and same AmountLabel
                    possibleMatches.ForEach(noteSection => noteSection.AmountsInNote.ForEach(iv => { 
                        if (Math.Abs(iv.Value) == Math.Abs(amount) && noteDetector.IsAmountLabelMatching(context, iv)) 
                        {
                            result.Add(iv.IndexedLocation);
                        }
                    }));

                    // If no section matches with same amount and same label were found, match on amount only
                    if (!result.Any())
                    {
                        possibleMatches.ForEach(noteSection => noteSection.AmountsInNote.ForEach(iv => { 
                            if (Math.Abs(iv.Value) == Math.Abs(amount)) 
                            {
                                result.Add(iv.IndexedLocation);
                            }
                        }));
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Works in this order: a label match in the cited sections, then a label match in the
        /// other relevant sections, then the first amount of the cited sections. Returns null when
        /// none of these applies.
        /// </summary>
        protected override IndexedLocation FindWrongSuggestionForContext(AmountContext context, Dictionary<int, List<Note>> notes)
        {
            if (context.Notes == null || !context.Notes.Any())
            {
                return null;
            }

            // When the table has no label, the label is null and no note section is relevant.
            var tableLabel = noteDetector.TableLabels.ContainsKey(context.Table) ? noteDetector.TableLabels[context.Table] : null;

            // Get all notes in relevant note section
            var relevantNoteSection = notes.SelectMany(n => n.Value).Where(n => {
                    int distance = StringUtils.LevenshteinDistance(n.TableLabel, tableLabel);
                    return distance < noteDetector.Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > LevenshteinDistanceEmptyStringResult;
                }).ToList();

            foreach (int noteNumber in context.Notes)
            {
         
                if (notes.ContainsKey(noteNumber) && noteDetector.TableLabels.ContainsKey(context.Table))
                {
                    // Try to find suggestion in relevant notes sections
                    var incorrectNoteSection = notes[noteNumber].Where(n => 
                        {
                            int distance = StringUtils.LevenshteinDistance(n.TableLabel, tableLabel);
                            return distance < noteDetector.Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > LevenshteinDistanceEmptyStringResult;
                        }).ToList();

                    if (incorrectNoteSection != null && incorrectNoteSection.Any())
                    {
                        // Label lookup needs the Japanese detector. With any other detector this
                        // cited note yields nothing and the loop moves on to the next one.
                        if (this.noteDetector is JapaneseNoteDetector jpDetector)
                        {
                            // Look for the label in the incorrectNoteSection rows
                            var label = jpDetector.FindLabelInNoteSections(incorrectNoteSection, context);
                            if (label != null)
                            {
                                return label;
                            }

                            // Look for label in other note section
                            var otherNoteSection = relevantNoteSection.Where(n => !incorrectNoteSection.Contains(n)).ToList();
                            label = jpDetector.FindLabelInNoteSections(otherNoteSection, context);
                            if (label != null)
                            {
                                return label;
                            }

                            // As a last resort, suggest the first amount in the notes
                            return incorrectNoteSection?.FirstOrDefault().AmountIndexValue.IndexedLocation;
                        }
                    }
                }
                // No matching note section found; try to give suggestion from other note sections
                else if (relevantNoteSection.Any())
                {
                    if (noteDetector is JapaneseNoteDetector jpDetector)
                    {
                        // Look for label in other note section
                        var label = jpDetector.FindLabelInNoteSections(relevantNoteSection, context);
                        if (label != null)
                        {
                            return label;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same opening as the base, but rescaling is limited to sections whose label is close
        /// enough. As a last step, the detector searches by amount label.
        /// </summary>
        protected override List<IndexedLocation> TryFindMatchesInDifferentScales(Dictionary<int, List<Note>> notes, AmountContext context)
        {
            var correctNoteSections = FindNoteMatchesForContext(notes, context, context.Amount);

            if (correctNoteSections.Any())
            {
                return correctNoteSections;
            }

            if (Math.Abs(context.Amount) < 10 && context.Amount.GetSignificantDecimalPlaces() == 0)
            {
                return correctNoteSections;
            }

            if (context.Notes != null && context.Notes.Any())
            {            
                foreach (int noteNumber in context.Notes)
                {
                    // If the table has no label, this note is skipped instead of throwing.
                    if (notes.ContainsKey(noteNumber) && noteDetector.TableLabels.ContainsKey(context.Table))
                    {
                        // If there are no matches in the correct notes, 
                        // we still have to flag the number in order to keep the context consistency
                        var amounts = notes[noteNumber].Where(n => {
                                    // Unlike FindNoteMatchesForContext, this reads the table label
                                    // only after its key is checked.
                                    int distance = StringUtils.LevenshteinDistance(n.TableLabel, noteDetector.TableLabels[context.Table]);
                                    return distance < noteDetector.Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > LevenshteinDistanceEmptyStringResult;
                                }).SelectMany(s => s.AmountsInNote);

                        decimal[] factors = new decimal[] { 0.001m, 0.000001m, 0.000000001m };

                        foreach (decimal factor in factors)
                        {
                            correctNoteSections = amounts.Where(iv => NumberUtils.NumbersMatchInDifferentThousandsScale(Math.Abs(context.Amount), Math.Abs(iv.Value), factor))
                                .Select(i => i.IndexedLocation)
                                .ToList();

                            if (correctNoteSections.Any())
                            {
                                return correctNoteSections;
                            }
                        }
                    }
                }
            }
           
            // This is reached only when no rescaled match is found. An empty result here leads to
            // a wrong-note suggestion.
            correctNoteSections = noteDetector.TryToFindAmountWithMatchingLabel(context)
                .Select(iv => iv.IndexedLocation)
                .ToList();

            return correctNoteSections;
        }

        /// <summary>
        /// Unlike the base, this does not require cited notes or the current year, so prior-year
        /// amounts and amounts without notes are also checked.
        /// </summary>
        protected override bool ShouldGiveSuggestionForContext(AmountContext context)
        {
            return context != null &&
                context.IsNote == false &&
                !noteDetector.PageInNotes(context.Location.PageNumber, ContextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes) &&
                !noteDetector.PageInNotes(context.Location.PageNumber, ContextGraph.NoteDetector.DetectedNotes.CompanyNotes);
        }
    }
}
