using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace QualeZo.Utils
{
    public static class StringUtils
    {
        public static readonly string[] AllDashes = {
            "-", // HYPHEN-MINUS
            "‐", // Hyphen
            "‑", // Non-Breaking Hyphen
            "‒", // Figure Dash
            "–", // EN DASH
            "—", // EM DASH  
            "―", // Horizontal Bar
            "−", // MINUS SIGN
            "﹘", // Small Em Dash
            "﹣", // Small Hyphen-Minus
            "－", // Fullwidth Hyphen-Minus
            "\u00AD", // Soft Hyphen
            "△", // Triangle up
            "-", // Hyphen Bullet (think OCR issue)
        };

        private static Regex isArabicRegex = new Regex(@"[\u0600-\u06FF]|[\u0750-\u077F]|[\uFB50-\uFC3F]|[\uFE70-\uFEFC]");
        private static Regex IsCJKRegex = new Regex(@"[\u4E00-\u9FEE]|[\u3400-\u3600]|[\uF900-\uFAFF]");
        private static Regex IsKoreanRegex = new Regex(@"[\uAC00-\uD7AF]|[\u1100-\u11FF]|[\u3130-\u318F]|[\uA960-\uA97F]|[\uD7B0-\uD7FF]");
        private static Regex IsJapaneseRegex = new Regex(@"[\u3000-\u303F]|[\u3040-\u309F]|[\u30A0-\u30FF]|[\uFF00-\uFFEF]");
        private static Regex IsCyrillicRegex = new Regex(@"[\p{IsCyrillic}]+");
        private static Regex IsHebrewRegex = new Regex(@"[\p{IsHebrew}]+");

        private const string IsCurrencyFormatRegex = @"(-?\s*{0}\s*[\d,.]+)|({0}\s*-?[\d,.]+)";

        private const string WHITE_SPACES = @"\s+";

        // On a standard arial men screen (1920x1080) at default screen scales (100%) at 24px height
        // I measured the length of the white space between some characters as part of text, these measurements are in this array
        // the actual pixel count and what is recorded is 29x the difference to get the value in mm
        // Any gaps outside the range of the ascii charaters are assumed to be the size of the space character
        // https://en.wikibooks.org/wiki/ASCII/Printable_characters
        private static readonly double[] AsciiCharacterWidths = new double[]
        {
            5.33333301544189D,  // " "
            9.911457061767578D, // '!'
            11.184889793396D,   // '"'
            14.49739074707031D, // '#'
            14.49739074707031D, // '$'
            19.98958015441895D, // '%'
            16.32552146911621D, // '&'
            8.48177051544189D,  // "'"
            10.81770896911621D, // '('
            10.81770896911621D, // ')'
            11.74739074707031D, // '*'
            14.95833015441895D, // '+'    
            9.911457061767578D, // ','
            10.81770896911621D, // '-'    
            9.911457061767578D, // '.'
            9.911457061767578D, // '/'
            14.49739074707031D, // '0'
            14.49739074707031D, // '1'
            14.49739074707031D, // '2'
            14.49739074707031D, // '3'
            14.49739074707031D, // '4'
            14.49739074707031D, // '5'
            14.49739074707031D, // '6'
            14.49739074707031D, // '7'
            14.49739074707031D, // '8'
            14.49739074707031D, // '9'
            9.911457061767578D, // ':'
            9.911457061767578D, // ';'
            14.95833015441895D, // '<'
            14.95833015441895D, // '='
            14.95833015441895D, // '>'
            14.49739074707031D, // '?'
            22.05989074707031D, // '@'
            16.32552146911621D, // 'A'
            16.32552146911621D, // 'B'
            17.23177146911621D, // 'C'
            17.23177146911621D, // 'D'
            16.32552146911621D, // 'E'
            15.40364074707031D, // 'F'
            18.15364074707031D, // 'G'
            17.23177146911621D, // 'H'
            9.911457061767578D, // 'I'
            13.57552146911621D, // 'J'
            16.32552146911621D, // 'K'
            14.49739074707031D, // 'L'
            19.05989074707031D, // 'M'
            17.23177146911621D, // 'N'
            18.15364074707031D, // 'O'
            16.32552146911621D, // 'P'
            18.15364074707031D, // 'Q'
            17.23177146911621D, // 'R'
            16.32552146911621D, // 'S'
            15.40364074707031D, // 'T'
            17.23177146911621D, // 'U'
            16.32552146911621D, // 'V'
            20.88802146911621D, // 'W'
            16.32552146911621D, // 'X'
            16.32552146911621D, // 'Y'
            15.40364074707031D, // 'Z'
            9.911457061767578D, // '['
            9.911457061767578D, // '\'
            9.911457061767578D, // ']'
            13.06771087646484D, // '^'
            14.49739074707031D, // '_'
            10.81770896911621D, // '`'    
            14.49739074707031D, // 'a'
            14.49739074707031D, // 'b'
            13.57552146911621D, // 'c'
            14.49739074707031D, // 'd'
            14.49739074707031D, // 'e'    
            9.911457061767578D, // 'f'
            14.49739074707031D, // 'g'
            14.49739074707031D, // 'h'
            8.997395515441895D, // 'i'
            8.997395515441895D, // 'j'
            13.57552146911621D, // 'k'
            8.997395515441895D, // 'l'
            19.05989074707031D, // 'm'
            14.49739074707031D, // 'n'
            14.49739074707031D, // 'o'
            14.49739074707031D, // 'p'
            14.49739074707031D, // 'q'
            10.81770896911621D, // 'r'
            13.57552146911621D, // 's'
            9.911457061767578D, // 't'
            14.49739074707031D, // 'u'
            13.57552146911621D, // 'v'
            17.23177146911621D, // 'w'
            13.57552146911621D, // 'x'
            13.57552146911621D, // 'y'
            13.57552146911621D, // 'z'
            10.84114074707031D, // '{'
            9.614582061767578D, // '|'
            10.84114074707031D, // '}'
            14.95833015441895D, // '~'
            //DEL
        };

        static StringUtils()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static string RemoveSpecialCharactersAndLowerCase(this string str, bool removePunctuations = true, bool removeSymbols = true)
        {
            var sbuilder = new StringBuilder();

            foreach (char c in str)
            {
                if (removePunctuations && char.IsPunctuation(c)) continue;
                if (removeSymbols && char.IsSymbol(c)) continue;
                sbuilder.Append(c);
            }

            return Regex.Replace(sbuilder.ToString().ToLower().Trim(), WHITE_SPACES, " "); 
        }

        public static string RemoveWhitespaces(string str)
        {
            return Regex.Replace(str, WHITE_SPACES, "");
        }

        public static string RemoveDiacritics(string diacriticString)
        {
            // The Hebrew code page has the letters but not the points, which the empty fallback
            // drops; the bytes are read back with the same code page.
            var hebrew = Encoding.GetEncoding("ISO-8859-8", new EncoderReplacementFallback(string.Empty), DecoderFallback.ReplacementFallback);
            var bytes = hebrew.GetBytes(diacriticString);
            return hebrew.GetString(bytes);
        } 

        public static string SimplifyDashes(string valueString)
        {
            if (valueString == null) return null;
            return Regex.Replace(valueString, "[" + string.Join("", AllDashes) + "]", "-");
        }
        public static string RemoveDashes(string valueString)
        {
            if (valueString == null) return null;
            return Regex.Replace(valueString, "[" + string.Join("", AllDashes) + "]", "");
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            var padded = base64EncodedData.PadRight(base64EncodedData.Length + (4 - base64EncodedData.Length % 4) % 4, '=');
            var base64EncodedBytes = Convert.FromBase64String(padded);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
        public static bool IsLetterDigitOrSymbol(this char c)
        {
            return Char.IsSymbol(c) || Char.IsLetterOrDigit(c);
        }

        public static string SwapDotsAndCommas(string input)
        {
            var output = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '.')
                {
                    output.Append(',');
                }
                else if (input[i] == ',')
                {
                    output.Append('.');
                }
                else
                {
                    output.Append(input[i]);
                }
            }
            return output.ToString();
        }

        // We use the unofficial IANA language subtags to designate non western languages
        public static string GetUncommonStringLanguage(string word)
        {
            if (isArabicRegex.IsMatch(word))
            {
                return "ar";
            }
            if (IsKoreanRegex.IsMatch(word))
            {
                return "ko";
            }
            if (IsJapaneseRegex.IsMatch(word))
            {
                return "ja";
            }
            if (IsCJKRegex.IsMatch(word))
            {
                return "zh-Hans";
            }
            if (IsCyrillicRegex.IsMatch(word))
            {
                return "cyrl";
            }
            return "unk";
        }
        public static bool IsJapaneseOrChinese(string word)
        {
            return IsCJKRegex.IsMatch(word);
        }
        public static bool IsArabic(string word)
        {
            return isArabicRegex.IsMatch(word);
        }
        public static bool IsHebrew(string word)
        {
            return IsHebrewRegex.IsMatch(word);
        }
        public static bool IsKorean(string word)
        {
            return IsKoreanRegex.IsMatch(word);
        }

        public static MatchCollection GetJapaneseChineseCharacterMatches(this string text)
        {
            return Regex.Matches(text, @"[\u4E00-\u9FFF]");
        }

        public static string JoinRightToLeftWords(List<string> words)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var word in words)
            {
                var charArray = word.ToCharArray();

                // Don't reverse numbers, words that are new lines, or symbols
                var isDecimal = decimal.TryParse(word.Replace(",", String.Empty), out decimal _);
                if (!isDecimal && word != "\r\n")
                {
                    Array.Reverse(charArray);
                }

                string reverseWord = new string(charArray);

                sb.Append(reverseWord);
                sb.Append(" ");
            }

            var rightToLeftText = String.Join(" ", sb.ToString().Split(' ').Reverse()).Trim();
            var lines = rightToLeftText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            Array.Reverse(lines);

            return String.Join(" ", lines);
        }

        /*
        To be passed words object in human reading order 
        i.e. Possible future language changes may require this to be updated or just treat symbols as english
        */
        public static string JoinWords(List<string> words)
        {
            StringBuilder sb = new StringBuilder();
            bool previousWordNeedsSeparator = false; // removes extra spaces around symbols and non-alphanumeric characters 

            foreach (var word in words)
            {
                if (previousWordNeedsSeparator && !IsJapaneseOrChinese(word))
                {
                    sb.Append(" ");
                }

                // Remove need for separator whenever newline occurs
                if(word.Replace(" ", "") == "\r\n")
                    previousWordNeedsSeparator = false;
                else
                {
                    sb.Append(word);
                    previousWordNeedsSeparator = word.Length > 1 || !IsJapaneseOrChinese(word);
                }
            }

            return sb.ToString().Trim();
        }

        /**
         * Assumes the text consists of Ascii characters
         *
         * Returns the index of the character that crosses the given distance
         * Returns 0 if the text is empty or whitespace, the width is zero or negative or the distance is negative
         * Returns text.Length - 1 if the distance is greater than text width
         */
        public static int GetCharAtRectangleEdge(string text, double textWidth, double distance, bool isLeftEdge)
        {
            if (string.IsNullOrWhiteSpace(text) || textWidth <= 0 || distance < 0)
            {
                return 0;
            }

            if (distance > textWidth)
            {
                return text.Length - 1;
            }


            // If any char codes are outside the opening and closing ascii12 char codes, we will assume everything has one width with no kerning
            if (text.Where(c => c > 126 || c < 32).Any())
            {
                double staticWidth = textWidth / text.Length;
                // The nearest character boundary, as below: the left edge is the first character
                // after it (-1 past the last one) and the right edge the last one before it.
                int boundary = (int)Math.Round(distance / staticWidth);
                return isLeftEdge ? (boundary < text.Length ? boundary : -1) : boundary - 1;
            }


            double charSizeMod = GetSizeRatio(text, textWidth);

            if (isLeftEdge)
            {
                /* 
                * Distance does not directly correspond to the amount of characters, because rounding up is better than down 
                */
                double currentDistance = 0;

                for (int i = 0; i < text.Length; i++)
                {
                    double charWidth = charSizeMod * AsciiCharacterWidths[text[i] - 32];
                    double totalCharWidth = charSizeMod * AsciiCharacterWidths[text[i] - 32];
                    currentDistance += totalCharWidth;
                    if (distance < currentDistance - charWidth / 2)
                    {
                        return i;
                    }
                }

                return -1;
            }
            else
            {
                double currentDistance = charSizeMod * AsciiCharacterWidths[text[0] - 32];

                for (int i = 1; i < text.Length; i++)
                {
                    double totalCharWidth = charSizeMod * AsciiCharacterWidths[text[i] - 32];
                    currentDistance += charSizeMod * AsciiCharacterWidths[text[i] - 32];
                    if (distance < currentDistance - totalCharWidth/2)
                    {
                        return i - 1;
                    }
                }

                return text.Length - 1;

            }
        }

        /**
         * Assumes the text consists of Ascii characters
         * Returns the distance to the left edge until the character at index charIndex is encountered
         * Returns textWidth if charIndex is greater than text width
         * Returns 0 if the text is empty or whitespace, the width or index is zero or negative
         */
        public static double GetDistanceUntilChar(string text, double textWidth, int charIndex)
        {
            if (string.IsNullOrWhiteSpace(text) || textWidth <= 0 || charIndex < 0)
            {
                return 0;
            }

            if (charIndex > text.Length + 1)
            {
                return textWidth;
            }

            // If any char codes are outside the opening and closing ascii12 char codes, we will assume everything has one width with no kerning
            if (text.Where(c => (c > 126 || c < 32)).Any())
            {
                double staticWidth = textWidth / text.Length;
                return charIndex * staticWidth;
            }

            double charSizeMod = GetSizeRatio(text, textWidth);

            return text.Take(charIndex).Sum(c => AsciiCharacterWidths[c - 32]) * charSizeMod;
        }

        public static string FormatDecimalForUI(this decimal val)
        {
            return Regex.Replace(
                String.Format("{0:n}", val),  // Turn 1234.50 into 1,234.50
                "[" + System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "]?00+$",  // Remove trailing .00, .000, etc.
                ""
            );
        }

        public static double GetSizeRatio(string text, double textWidth)
        {
            return textWidth / text.Sum(c => AsciiCharacterWidths[c - 32]);
        }

        public static bool IsRightToLeft(string word)
        {
            return (StringUtils.IsArabic(word) || StringUtils.IsHebrew(word));
        }

        public static string ConvertCamelCaseToSpaced(this string input)
        {
            string spaced = Regex.Replace(input, @"([A-Z])([A-Z])([a-z])|([a-z])([A-Z])", "$1$4 $2$3$5");
            return spaced;
        }

        public static string SetEncodingToUTF8(string value)
        {
            var bytes = Encoding.Default.GetBytes(value);
            var result = Encoding.UTF8.GetString(bytes);
            return result;
        }

        public static bool HasCurrencySign(string text)
        {
            if (text.Length > 1)
            {
                string escaped = Regex.Escape(new string(CoreConstants.CurrencySymbols));
                string replaced = "[" + escaped + "]";
                var regex = new Regex(string.Format(IsCurrencyFormatRegex, replaced));
                return regex.IsMatch(text);
            }

            return false;
        }

        public static int LevenshteinDistance(this string string1, string string2)
        {

            if (string1 == null || string2 == null) return -1;

            int string1Len = string1.Length;
            int string2Len = string2.Length;

            int[,] d = new int[string1Len + 1, string2Len + 1];

            // Total number of characters the first string requires
            // to make the strings the same
            if (string1Len == 0) return string2Len;

            // Total number of characters the second string requires
            // to make the strings the same
            if (string2Len == 0) return string1Len;

            // Step 1 setup the first cells to be incrmental for the corresponding 
            // row/column positions from 1 to string1Len and string2Len
            int i = 0;
            while (i <= string1Len)
                d[i, 0] = i++;

            int j = 0;
            while (j <= string2Len)
                d[0, j] = j++;

            // Step 2 & 3
            for (i = 1; i <= string1Len; i++)
            {
                for (j = 1; j <= string2Len; j++)
                {

                    // Step 4 determines if there is a cost by comparing the characters
                    int cost = (string2[j - 1] == string1[i - 1]) ? 0 : 1;

                    // Step 5 we determine in this position what the distance is.
                    // First we get the distance +1 of the top cell, also the same for 
                    // the left cell.  Then we determine the cost of the character on the
                    // diagnol. We get the min out of these three values.
                    d[i, j] =
                        Math.Min(
                            Math.Min(
                                d[i - 1, j] + 1,
                                d[i, j - 1] + 1
                            ),
                            d[i - 1, j - 1] + cost
                        );
                }
            }

            // Step 7 is the last position which states the number of characters strings
            // differ from each other 
            return d[string1Len, string2Len];
        }

        public static bool IsStringEqualWithoutSpace(string str1, string str2)
        {
            if (str1 == null || str2 == null)
                return false;

            string withOutSpaceStr1 = Regex.Replace(str1, WHITE_SPACES, string.Empty);
            string withOutSpaceStr2 = Regex.Replace(str2, WHITE_SPACES, string.Empty);
            return string.Equals(withOutSpaceStr1, withOutSpaceStr2);

        }
    }
}
