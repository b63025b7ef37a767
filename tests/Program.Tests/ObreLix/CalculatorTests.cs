using System;
using System.Linq;
using ObreLix.Models.Enum;
using ObreLix.Services.Calculator;
using Xunit;

namespace Program.Tests.ObreLix
{
    /// <summary>
    /// The calculator page (CalculatorViewModel) feeds the amounts the user picks into
    /// CalculationService and shows the rows Calculate returns.
    /// </summary>
    public class CalculatorTests
    {
        private static ICalculationService Calculator(params (decimal Amount, ArithmeticOperator Operator)[] items)
        {
            ICalculationService service = new CalculationService();
            foreach (var (amount, op) in items)
            {
                // The first item carries operator None and starts the run.
                service.AddCalculation(amount, op);
            }

            return service;
        }

        [Fact]
        public void Calculate_SumsAdditionsIntoTheRunningTotal()
        {
            // 100 + 20 - 5 + 15 = 130; four rows for the items plus one Equal row make 5.
            var rows = Calculator((100m, ArithmeticOperator.None), (20m, ArithmeticOperator.Addition), (5m, ArithmeticOperator.Subtraction), (15m, ArithmeticOperator.Addition)).Calculate();

            Assert.Equal(5, rows.Count);
            Assert.Equal(ArithmeticOperator.Equal, rows.Last().Operator);
            Assert.Equal(130m, rows.Last().Amount);
        }

        [Fact]
        public void Calculate_EmitsIntermediateResultsWhereRequested()
        {
            var service = Calculator((200m, ArithmeticOperator.None), (50m, ArithmeticOperator.Multiplication), (100m, ArithmeticOperator.Division), (80m, ArithmeticOperator.Percentage));
            // Adds an Equal row after the multiplication at index 1, as well as the final one.
            service.RequestResultAfterIndex(1);

            var results = service.Calculate().Where(r => r.Operator == ArithmeticOperator.Equal).Select(r => r.Amount).ToList();

            // 200 * 50 = 10000 after index 1; then / 100 = 100; then the change from 80 to 100 is 25 %.
            Assert.Equal(new[] { 10000m, 25m }, results);
        }

        [Fact]
        public void Calculate_HandlesFewItemsAndDivisionByZero()
        {
            // With no items there is no Equal row either.
            Assert.Empty(new CalculationService().Calculate());
            // A single item gives its own row and no Equal row.
            Assert.Single(Calculator((7m, ArithmeticOperator.None)).Calculate());
            // Decimal division by zero throws from Calculate, not from AddCalculation.
            Assert.Throws<DivideByZeroException>(() => Calculator((7m, ArithmeticOperator.None), (0m, ArithmeticOperator.Division)).Calculate());
        }
    }
}
