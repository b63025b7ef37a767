/*
 * Rewrites a raw OCR JSON result in place: when its content text is Korean, each page's words
 * array is rebuilt so that runs of adjacent single-character Korean words become one word. A run
 * continues while the next word's span offset equals the run's start offset plus the count
 * gathered so far. The merged word keeps that offset, takes the count as its length, and gets one
 * rectangle bounding all member polygons. Other words pass through unchanged and in their original
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QualeZo.Utils;
using Newtonsoft.Json.Linq;

namespace QualeZo.Services;

internal static class KoreanOCRResultProcessor
{
    internal static void CombineKoreanWords(JToken rawResult)
    {
         var analyzeResult = rawResult["analyzeResult"];

        if (analyzeResult == null || analyzeResult["content"] == null)
        {
            return;
        }

        if (StringUtils.IsKorean(analyzeResult["content"].Value<string>()))
        {
            CombineKoreanWordsForPages((JArray)analyzeResult["pages"]);
        }
    }

    private static void CombineKoreanWordsForPages(JArray pages)
    {
        foreach (var page in pages)
        {
            JToken words = page["words"];
            var newWords = new JArray();
            for (int i = 0; i < words.Count(); i++)
            {
                JToken currentWord = words[i];
                var content = (string)currentWord["content"];
                if (!IsSingleKoreanSymbol(content))
                {
                    newWords.Add(currentWord);
                    continue;
                }

                var polygons = new List<JArray>();
                var newWordStringBuilder = new StringBuilder();
                // Offsets are positions in the content text: single Korean words at offsets 10, 11
                // and 12 merge into one word with offset 10 and length 3, while a word at 14 would
                // start a new run.
                var offset = currentWord["span"]["offset"].Value<int>();
                int wordCount = 0;
                do
                {
                    newWordStringBuilder.Append(content);
                    polygons.Add((JArray)currentWord["polygon"]);
                    wordCount++;

                    i++;
                    if (i == words.Count())
                    {
                        break;
                    }

                    currentWord = words[i];
                    content = (string)currentWord["content"];
                }
                while (offset + wordCount == currentWord["span"]["offset"].Value<int>() &&
                       IsSingleKoreanSymbol(content));
                // The loop leaves i on the first word that broke the run, or past the end;
                // stepping back lets the for loop's increment land on that word so it is still
                // examined.
                i -= 1;

                var polygon = CombinePolygons(polygons);

                var combinedWord = new JObject
                {
                    ["content"] = newWordStringBuilder.ToString(),
                    ["span"] = new JObject
                    {
                        ["offset"] = offset,
                        ["length"] = wordCount
                    },
                    ["polygon"] = polygon
                };

                newWords.Add(combinedWord);
            }

            page["words"] = newWords;
        }
    }

    private static JArray CombinePolygons(List<JArray> polygons)
    {
        if (!polygons.Any())
        {
            return new JArray();
        }
        // Each polygon is a flat list of alternating x and y values, so after flattening, even
        // indices are x and odd indices are y.
        var corners = polygons.SelectMany(x => x.ToObject<List<float>>()).ToArray();

        var minX = corners[0];
        var maxX = corners[0];
        var minY = corners[1];
        var maxY = corners[1];

        for (var i = 0; i < corners.Length; i++)
        {
            if (i % 2 == 0)
            {
                if (corners[i] < minX)
                {
                    minX = corners[i];
                }

                if (corners[i] > maxX)
                {
                    maxX = corners[i];
                }
            }
            else
            {
                if (corners[i] < minY)
                {
                    minY = corners[i];
                }

                if (corners[i] > maxY)
                {
                    maxY = corners[i];
                }
            }
        }

        // The result is the axis-aligned bounding box as four corners: polygons spanning x 1 to 5
        // and y 2 to 4 give 1,2, 5,2, 5,4, 1,4.
        return new JArray
            {
                minX, minY,
                maxX, minY,
                maxX, maxY,
                minX, maxY,
            };
    }

    private static bool IsSingleKoreanSymbol(string word)
    {
        // A merge candidate must be exactly one character long and Korean according to
        // StringUtils.IsKorean.
        return word.Length == 1 && StringUtils.IsKorean(word);
    }
}
