using System.Collections.Generic;
using ObreLix.Models.Enum;

namespace ObreLix.Services.Calculator
{
    /// <summary>
    /// Contract of <see cref="CalculationService"/>: the calculator's running list of amounts and operators.
    /// </summary>
    public interface ICalculationService
    {
        void RequestResultAfterIndex(int index);

        void AddCalculation(decimal amount, ArithmeticOperator arithmeticOperator, int? afterIndex = null);

        void ResetCalculations();

        List<CalculationItem> Calculate();
    }
}
