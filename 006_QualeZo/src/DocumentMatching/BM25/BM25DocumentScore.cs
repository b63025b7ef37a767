/*
 * Holds one document's BM25 and snip scores under one exact/rounded permutation, the unit
 * RunMatching sorts.
 */
using QualeZo.Models;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace QualeZo.DocumentMatching.BM25
{
    public class BM25DocumentScore
    {
        public readonly Document Doc;
        public readonly double BM25Score;
        public readonly double SnipScore;
        public readonly int NumRoundings;
        public readonly ImmutableDictionary<DocumentMatchingParameter, Boolean> TestPermutationMapping;

        public BM25DocumentScore(Document doc, double BM25Score, double snipScore, Dictionary<DocumentMatchingParameter, Boolean> testPermutationMapping)
        {
            Doc = doc;
            this.BM25Score = BM25Score;
            this.SnipScore = snipScore;
            // NumRoundings counts parameters set to rounded; the mapping is copied into an
            // immutable dictionary.
            this.NumRoundings = testPermutationMapping.Values.Count(v => v);
            this.TestPermutationMapping = testPermutationMapping.ToImmutableDictionary();
        }
    }
}
