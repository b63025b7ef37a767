/*
 * Keeps an ordered list of operand entries and folds it left to right, with no operator
 * precedence, into a tape that interleaves entries with results. RequestResultAfterIndex marks
 * positions where an intermediate result should appear. AddCalculation appends an entry, or
 * inserts one and shifts the marks so each mark stays on the same entry. ResetCalculations clears
 * both lists together.
 */
using ObreLix.Models.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreLix.Services.Calculator
{
    public class CalculationItem
    {
        public decimal Amount { get; set; }

        public ArithmeticOperator Operator { get; set; }
    }

    public class CalculationService : ICalculationService
    {
        private readonly List<CalculationItem> calculations = new List<CalculationItem>();
        /// <summary>
        /// Holds positions in calculations after which Calculate emits the running value. A
        /// duplicate mark still yields one result, because only Contains is checked.
        /// </summary>
        private List<int> resultIndexes = new List<int>();

        public void RequestResultAfterIndex(int index)
        {
            resultIndexes.Add(index);
        }

        public void AddCalculation(decimal amount, ArithmeticOperator arithmeticOperator, int? afterIndex = null)
        {
            var buffer = new CalculationItem()
            {
                Amount = amount,
                Operator = arithmeticOperator
            };

            // afterIndex must lie between -1 and Count-1, or List.Insert throws
            // ArgumentOutOfRangeException. A value of -1 puts the new entry first.
            if (afterIndex.HasValue)
            {
                // Inserting after afterIndex shifts later items by one, so result positions past it are
                // shifted too; positions at or before it stay.
                calculations.Insert(afterIndex.Value + 1, buffer);

                // For example, marks [1, 3] with afterIndex 2 become [1, 4]. The entry at 3 has
                // moved to 4, while the entry at 1 stays where it was.
                var bufferResultIndexes = new List<int>();
                foreach (var resultIndex in resultIndexes)
                {
                    if (resultIndex <= afterIndex.Value)
                    {
                        bufferResultIndexes.Add(resultIndex);
                    }
                    else
                    {
                        bufferResultIndexes.Add(resultIndex+1);
                    }
                }
                resultIndexes = bufferResultIndexes;
            }
            else
            {
                // Appending moves no existing entry, so the marks remain valid as they are.
                calculations.Add(buffer);
            }
        }

        public void ResetCalculations()
        {
            calculations.Clear();
            resultIndexes.Clear();
        }

        public List<CalculationItem> Calculate()
        {
            var retVal = new List<CalculationItem>();

            // An empty list yields an empty tape, and a single entry comes back alone with no
            // result entry.
            if (calculations.Count == 0) return retVal;
            if (calculations.Count == 1)
            {
                retVal.Add(calculations.First());
                return retVal;
            }

            // The first entry seeds the running value and its own operator is never applied. A
            // mark at position 0 can never emit, because the loop starts at 1.
            var calcItem = calculations.First();
            var calcResult = CreateCalculationResult(calcItem.Amount);

            retVal.Add(calcItem);

            // Each entry's operator combines that entry with the value so far. For example, 10,
            // then 5 with Subtraction, then 2 with Multiplication gives 10-5=5 and then 5*2=10, so
            // the tape reads 10, 5, 2, 10.
            for (var index = 1; index < calculations.Count; index++)
            {
                calcItem = calculations[index];
                retVal.Add(calcItem);

                // An addition item is summed into the running value like any other operator.
                calcResult = ExecuteOperation(calcResult, calcItem, calcItem.Operator);
                // A result is emitted at requested positions and always after the last item.
                if (resultIndexes.Contains(index) || index == calculations.Count-1)
                {
                    // The emitted result entry carries the Equal operator, which is how it is told
                    // apart from operands.
                    retVal.Add(calcResult);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Computes "a operator b", and a null b simply re-wraps a. Division and Percentage throw
        /// DivideByZeroException when b is zero. Percentage gives the change from b to a in
        /// percent, so a=120 and b=100 yields 20. Any other operator, including Equal, throws
        /// InvalidOperationException.
        /// </summary>
        private CalculationItem ExecuteOperation(CalculationItem a, CalculationItem b, ArithmeticOperator @operator)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) return CreateCalculationResult(a.Amount);
            switch (@operator)
            {
                case ArithmeticOperator.Addition:
                    return CreateCalculationResult(a.Amount + b.Amount);
                case ArithmeticOperator.Subtraction:
                    return CreateCalculationResult(a.Amount - b.Amount);
                case ArithmeticOperator.Multiplication:
                    return CreateCalculationResult(a.Amount * b.Amount);
                case ArithmeticOperator.Division:
                    return CreateCalculationResult(a.Amount / b.Amount);
                case ArithmeticOperator.Percentage:
                    return CreateCalculationResult(((a.Amount - b.Amount) / b.Amount) * 100);
                default:
                    throw new InvalidOperationException($"{@operator}");
            }
        }

        /// <summary>
        /// Wraps an amount as a new result entry marked with the Equal operator.
        /// </summary>
        private CalculationItem CreateCalculationResult(decimal amount)
        {
            return new CalculationItem()
            {
                Amount = amount,
                Operator = ArithmeticOperator.Equal
            };
        }
    }
}
