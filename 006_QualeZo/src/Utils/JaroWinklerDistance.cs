/*
 * Measures how far apart two strings are as one minus their Jaro-Winkler similarity, so 0 means
 * identical and 1 means nothing in common. Adjacency first pairs equal characters that sit close
 * enough in both strings (FindCommon), then counts matched characters that appear in a different
 * order (FindHalfTransposed), and turns both counts into the Jaro weight. When that weight is high
 * enough, a shared leading prefix raises it further.
 */
using System;

namespace QualeZo.Utils
{
    public static class JaroWinklerDistance
    {
        /// <summary>
        /// The prefix boost applies only when the Jaro weight is above this value.
        /// </summary>
        private static readonly double mWeightThreshold = 0.7;
        /// <summary>
        /// At most this many leading characters count toward the prefix boost.
        /// </summary>
        private static readonly int maxPrefixLength = 4;

        public static double Distance(string aString1, string aString2)
        {
            return 1.0 - Adjacency(aString1, aString2);
        }

        private static double Adjacency(string a, string b)
        {
            var aLen = a.Length;
            var bLen = b.Length;

            // Two empty strings are identical (similarity 1). An empty a against a non-empty b
            // scores 0. An empty b falls through and scores 0 because nothing can match.
            if (aLen == 0) return bLen == 0 ? 1.0 : 0.0;

            // Characters pair only within this distance of each other, e.g. two 6-character
            // strings use 6/2-1 = 2.
            var searchRange = Math.Max(0, Math.Max(aLen, bLen) / 2 - 1);

            var bMatched = new bool[bLen];
            var aMatched = new bool[aLen];

            var numCommon = FindCommon(a, b, aLen, searchRange, bLen, bMatched, aMatched);
            if (numCommon == 0) return 0.0;

            // Each out-of-order pair is seen once from each side, so halving gives the
            // transposition count.
            var numTransposed = FindHalfTransposed(a, b, aLen, bMatched, aMatched) / 2;
            // Worked example "MARTHA"/"MARHTA": 6 common, 1 transposition, weight (1 + 1 + 5/6)/3
            // ≈ 0.944; the prefix "MAR" gives 0.944 + 0.1·3·0.056 ≈ 0.961, so Distance ≈ 0.039.
            var weight = Weight(numCommon, aLen, bLen, numCommon, numTransposed);
            if (weight <= mWeightThreshold) return weight;

            var maxCompare = Math.Min(maxPrefixLength, Math.Min(a.Length, b.Length));
            var pos = 0;
            while (pos < maxCompare && a[pos] == b[pos]) pos++;

            if (pos == 0) return weight;
            return GetResult(weight, pos);
        }

        private static double Weight(double numCommonD, double aLen, double bLen, 
            double numCommon, double numTransposed)
        {
            return (numCommonD / aLen + numCommonD / bLen +
                    (numCommon - numTransposed) / numCommonD) / 3.0;
        }

        private static double GetResult(double weight, double pos)
        {
            const double scalingFactor = 0.1;
            // With at most 4 prefix characters the boost covers at most 40% of the gap to 1, so
            // the result stays at or below 1.
            return weight + scalingFactor * pos * (1.0 - weight);
        }

        /// <summary>
        /// Greedy pairing: each character of a takes the first unused equal character of b inside
        /// its window. Both flag arrays are filled in for the transposition pass.
        /// </summary>
        private static int FindCommon(string a, string b, int aLen,
            int searchRange, int bLen, bool[] bMatched, bool[] aMatched)
        {
            var ret = 0;
            for (var i = 0; i < aLen; i++)
            {
                var jmin = Math.Max(0, i - searchRange);
                var jmax = Math.Min(i + searchRange + 1, bLen);

                for (var j = jmin; j < jmax; j++)
                {
                    if (bMatched[j] || a[i] != b[j]) continue;

                    aMatched[i] = true;
                    bMatched[j] = true;
                    ret++;
                    break;
                }
            }
            return ret;
        }

        private static int FindHalfTransposed(string a, string b, int aLen, bool[] bMatched, bool[] aMatched)
        {
            var numTransposed = 0;
            var ptrB = 0;

            for (var i = 0; i < aLen; i++)
            {
                if (!aMatched[i]) continue;

                while (!bMatched[ptrB]) ptrB++;

                if (a[i] != b[ptrB]) numTransposed++;

                ptrB++;
            }

            return numTransposed;
        }
    }
}
