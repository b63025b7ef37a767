using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.ComponentModel.DataAnnotations;
using System.Collections;
using System.Text.Json;

namespace IxdeLia.Index.Processor.Utils
{
    static class StringUtils
    {
        internal static readonly string[] AllDashes = new string[] { "-", "‐", "‑", "‒", "–", "—", "―", "−", "﹘", "﹣", "－", "­", "△", "-" };
        private const string Hyphens = "-‐‑\u00AD﹣－";
        private static Regex isArabicRegex = new Regex(@"[\u0600-\u06FF]|[\u0750-\u077F]|[\uFB50-ﰿ]|[\uFE70-ﻼ]"); //The Unicode ranges for Arabic characters
        private static Regex IsCJKRegex = new Regex(@"[\u4E00-\u9FEE]|[\u3400-\u3600]|[\uF900-\uFAFF]"); // Chinese|Japanese ranges refer https://stackoverflow.com/questions/21109335/regular-expression-detecting-chinese-character-in-java 
        private static Regex IsKoreanRegex = new Regex(@"[\uAC00-\uD7AF]|[\u1100-\u11FF]|[\u3130-\u318F]|[\uA960-\uA97F]|[\uD7B0-\uD7FF]"); //The Unicode ranges for Korean characters
        private static Regex IsJapaneseRegex = new Regex(@"[\u3000-\u303F]|[\u3040-\u309F]|[\u30A0-\u30FF]|[\uFF00-\uFFEF]"); //The Unicode ranges for Japanese characters
        /// <summary>
        /// Regex to match cirllic letter(s) in a bigger string
        /// </summary>
        private static Regex IsCyrillicRegex = new Regex(@"[\p{IsCyrillic}]+");
        private static Regex IsHebrewRegex = new Regex(@"[\p{IsHebrew}]+");

        static StringUtils()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Removes special characters like punctuatons, symbols, emojis e.t.c.
        /// Also removes multiple spaces and turns to one space. E.g. "Hello     World" becomes "hello world",
        /// and "sunday,    monday" becomes "sunday monday".
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        /// <param name="filterDashes">Also drops the dash variants of AllDashes that are not hyphens.</param>
        /// <param name="filterHyphens">Also drops the hyphen variants (see Hyphens), e.g. the soft hyphen, which is no punctuation.</param>
        internal static string RemoveSpecialCharactersAndLowerCase(this string str, bool removePunctuations = true, bool removeSymbols = true, bool filterDashes = false, bool filterHyphens = false)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if (AllDashes.Contains(c.ToString()) && (Hyphens.Contains(c) ? filterHyphens : filterDashes))
                    continue;
                if ((!removePunctuations || !char.IsPunctuation(c)) && (!removeSymbols || !char.IsSymbol(c)))
                    sb.Append(c);
            }

            return Regex.Replace(sb.ToString().ToLower().Trim(), @"\s+", " ");
        }

        /// <summary>
        /// Removes all whitespaces in a string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        internal static string RemoveWhitespaces(string str)
        {
            return Regex.Replace(str, @"\s+", "");
        }

        /// <summary>
        /// Remove diactrics (Hebrew) from string
        /// </summary>
        /// <param name="diacriticString"></param>
        /// <returns></returns>
        internal static string RemoveDiacritics(string diacriticString)
        {
            // The Hebrew code page has the letters but not the points, which the empty fallback
            // drops; the bytes are read back with the same code page.
            var hebrew = Encoding.GetEncoding("ISO-8859-8", new EncoderReplacementFallback(string.Empty), DecoderFallback.ReplacementFallback);
            var bytes = hebrew.GetBytes(diacriticString);
            return hebrew.GetString(bytes);
        }
        /// <summary>
        /// Replaces all variables of dashes with '-'
        /// </summary>
        /// <param name="valueString"></param>
        /// <returns></returns>
        internal static string SimplifyDashes(string valueString)
        {
            if (valueString == null)
                return null;
            return Regex.Replace(valueString, $"[{string.Join("", AllDashes)}]", "-");
        }

        /// <summary>
        /// Removes all variables of dashes.
        /// </summary>
        /// <param name="valueString"></param>
        /// <returns></returns>
        internal static string RemoveDashes(string valueString)
        {
            if (valueString == null)
                return null;
            return Regex.Replace(valueString, $"[{string.Join("", AllDashes)}]", "");
        }

        /// <summary>
        /// Base64 encode a string
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        internal static string Base64Encode(string plainText)
        {
            var textBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(textBytes);
        }

        /// <summary>
        /// Base64 decode a string
        /// </summary>
        /// <param name="base64EncodedData"></param>
        /// <returns></returns>
        internal static string Base64Decode(string base64EncodedData)
        {
            base64EncodedData = PadBase64String(base64EncodedData);
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Pad base64 string because sometimes last chars are missing during deserialization
        /// Ensures that string length is a correct multiple of 4 with '=' characters at the end
        /// </summary>
        /// <param name="base64Data"></param>
        /// <returns></returns>
        private static string PadBase64String(string base64Data)
        {
            base64Data = base64Data.PadRight(base64Data.Length + (4 - base64Data.Length % 4) % 4, '=');
            return base64Data;
        }
        /// <summary>
        /// Determine whether the character is letter, digit or symbol
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        internal static bool IsLetterDigitOrSymbol(this char c)
        {
            return char.IsSymbol(c) || char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// Swaps commas with dots and vice versa in the inputString
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        internal static string SwapDotsAndCommas(string input)
        {
            var result = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '.')
                {
                    result.Append(',');
                }
                else if (input[i] == ',')
                {
                    result.Append('.');
                }
                else
                {
                    result.Append(input[i]);
                }
            }
            return result.ToString();
        }

        internal static bool IsJapaneseOrChinese(string word)
        {
            return IsCJKRegex.IsMatch(word);
        }

        internal static bool IsArabic(string word)
        {
            return isArabicRegex.IsMatch(word);
        }

        internal static bool IsHebrew(string word)
        {
            return IsHebrewRegex.IsMatch(word);
        }

        internal static MatchCollection GetJapaneseChineseCharacterMatches(string text)
        {
            return Regex.Matches(text, @"[\u3000-\u303F]|[\u3040-\u309F]|[\u30A0-\u30FF]|[\uFF00-\uFFEF]|[\u4E00-\u9FAF]|[\u2605-\u2606]|[\u2190-\u2195]|\u203B|[\u00A5|\u00A2|\u00A3|\u00A4|\u00AC|\u00AF|\u00A6|\u0020|\u0009]");
        }

        internal static string JoinRightToLeftWords(List<string> words)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string str in words)
            {
                String reverseString;
                char[] charArray = str.ToCharArray();
                // if it is a number
                if (decimal.TryParse(str.Replace(",", string.Empty), out decimal decValue) || str == "\r\n")
                    reverseString = new string(charArray);
                else
                {
                    Array.Reverse(charArray);
                    reverseString = new string(charArray);
                }
                sb.Append(reverseString);
                sb.Append(" ");
            }
            var revStringArraySplittedBySpace = string.Join(" ", sb.ToString().Split(' ').Reverse()).Trim().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            Array.Reverse(revStringArraySplittedBySpace);
            return string.Join(" ", revStringArraySplittedBySpace);
        }

        /// <summary>
        /// Joins the words added from left to right.
        /// Primarily used for Japanese and Chinese but designed to also work with other languages.
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
        internal static string JoinWords(List<string> words)
        {
            StringBuilder sb = new StringBuilder();
            bool allowAddingSpace = false;
            foreach (string str in words)
            {
                if (allowAddingSpace && !IsJapaneseOrChinese(str))
                    sb.Append(" ");

                if (str.Replace(" ", "") == "\r\n")
                {
                    allowAddingSpace = false;
                    continue;
                }

                sb.Append(str);

                allowAddingSpace = str.Length > 1 || !IsJapaneseOrChinese(str);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Gets the character at the edge of rectangle that represents the substring.
        /// E.g. if the text is "Rectangle" it's bounding rectangle is the edge. If we want to select only the part of rectangle 
        /// "ctan" out of the string, we select everything after 30% of the width of the original rectangle: left edge is at: 0.30 * widthOfRectangle.
        /// This method would return 2, meaning the substring should begin from "c", since the last char that is ignored is at index 1.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textWidth"></param>
        /// <param name="distance"></param>
        /// <param name="onLeft"></param>
        /// <returns></returns>
        internal static int GetCharAtRectangleEdge(string text, double textWidth, double distance, bool onLeft)
        {
            if (string.IsNullOrWhiteSpace(text) || textWidth <= 0d || distance < 0)
                return 0;
            if (distance > textWidth)
                return text.Length - 1;

            // Outside printable ASCII every character is taken to have the same width. The nearest
            // character boundary gives, as below, the first character after it for the left edge
            // (-1 past the last one) and the last one before it for the right edge.
            if (text.Any(c => c > 126 || c < 32))
            {
                int boundary = (int)Math.Round(distance / (textWidth / text.Length));
                return onLeft ? (boundary < text.Length ? boundary : -1) : boundary - 1;
            }

            double sizeRatio = GetSizeRatio(text, textWidth);

            if (onLeft)
            {
                double leftEdgePosition = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    double charWidth = sizeRatio * MeasureCharacterWidth(text[i]);
                    leftEdgePosition += sizeRatio * MeasureCharacterWidth(text[i]);
                    if (distance < leftEdgePosition - (charWidth / 2))
                        return i;
                }
                return -1;
            }
            double rightEdgePosition = sizeRatio * MeasureCharacterWidth(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                double charWidth = sizeRatio * MeasureCharacterWidth(text[i]);
                rightEdgePosition += sizeRatio * MeasureCharacterWidth(text[i]);
                if (distance < rightEdgePosition - (charWidth / 2))
                    return i - 1;
            }
            return text.Length - 1;
        }

        internal static double GetDistanceUntilChar(string text, double textWidth, int charIndex)
        {
            if (string.IsNullOrWhiteSpace(text) || textWidth <= 0d || charIndex < 0)
                return 0;
            if (charIndex > text.Length + 1)
                return textWidth;

            if (text.Any(c => c > 126 || c < 32))
            {
                double widthOfOneChar = textWidth / text.Length;
                return charIndex * widthOfOneChar;
            }

            return text.Take(charIndex).Sum(c => MeasureCharacterWidth(c)) * GetSizeRatio(text, textWidth);
        }

        /// <summary>
        /// Remove trailing 00 suffix and the thousands separator, if number formatting is wrong.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        internal static string FormatDecimalForUI(decimal val)
        {
            var str = string.Format("{0:n}", val);
            return Regex.Replace(str, "[" + System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "]?00+$", "");
        }

        internal static double GetSizeRatio(string text, double textWidth)
        {
            return textWidth / text.Sum(c => MeasureCharacterWidth(c));
        }

        public static bool IsRightToLeft(IEnumerable<string> words)
        {
            return words.Count(IsArabic) + words.Count(IsHebrew) > words.Count() / 2;
        }

        public static bool IsRightToLeft(string word)
        {
            return IsArabic(word) || IsHebrew(word);
        }

        private static double MeasureCharacterWidth(char c)
        {
            return CharacterWidthUtils.AsciiCharacterWidths[c];
        }

        /// <summary>
        /// Sets value to UTF-8 ensures not null
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string SetEncodingToUTF8(string value)
        {
            var bytes = Encoding.Default.GetBytes(value);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
