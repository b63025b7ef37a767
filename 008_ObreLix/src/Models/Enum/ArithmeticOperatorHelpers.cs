/*
 * Maps each ArithmeticOperator to the text of its icon glyph and back again. Both lookup
 * directions read one static table, and the public extension and reverse helper just forward to
 * private lookups.
 */
using IxdeLia.Wpf.Common.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace ObreLix.Models.Enum
{
    public static class ArithmeticOperatorHelpers
    {
        /// <summary>
        /// Filled once when the type initialises, and nothing here writes to it afterwards. None is
        /// the only entry without a glyph; it maps to an empty string.
        /// </summary>
        private static Dictionary<ArithmeticOperator, string> ArithmeticSymbols = new Dictionary<ArithmeticOperator, string>()
        {
            { ArithmeticOperator.None, string.Empty },
            { ArithmeticOperator.Addition, IconGlyph.CalculatorAddition.ToString() },
            { ArithmeticOperator.Subtraction, IconGlyph.CalculatorSubtract.ToString() },
            { ArithmeticOperator.Multiplication, IconGlyph.CalculatorMultiply.ToString() },
            { ArithmeticOperator.Division, IconGlyph.CalculatorDivide.ToString() },
            { ArithmeticOperator.Percentage, IconGlyph.CalculatorPercentage.ToString() },
            { ArithmeticOperator.Equal, IconGlyph.Equals.ToString() },
        };

        public static string GetOperatorSymbol(this ArithmeticOperator arithmeticOperator)
        {
            return GetSymbol(arithmeticOperator);
        }

        public static ArithmeticOperator GetOperatorFromSymbol(string symbol)
        {
            return GetOperator(symbol);
        }

        private static ArithmeticOperator GetOperator(string symbol)
        {
            // A linear scan by value. When no value matches, FirstOrDefault returns a default pair
            // whose Key is default(ArithmeticOperator), so an unknown symbol yields that value
            // instead of throwing.
            return ArithmeticSymbols.FirstOrDefault(x => x.Value == symbol).Key;
        }

        private static string GetSymbol(ArithmeticOperator activeOperator)
        {
            if (ArithmeticSymbols.TryGetValue(activeOperator, out var symbol))
            {
                return symbol;
            }

            // Reached only for operator values missing from the table, such as an integer cast to
            // the enum.
            return IconGlyph.None.ToString();
        }
    }
}
