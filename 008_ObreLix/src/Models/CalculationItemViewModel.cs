/*
 * Holds observable state for one calculator entry, and each setter raises change notification only
 * when the value actually changes. Setting ArithmeticOperator keeps OperationString in step with
 * that operator's symbol.
 */
using ObreLix.Models.Enum;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreLix.Models
{
    public class CalculationItemViewModel : ObservableObject
    {
        private string content;
        /// <summary>
        /// The initial text comes from the addition glyph rather than from GetOperatorSymbol. It is
        /// replaced only once ArithmeticOperator is set to a value different from its current one.
        /// </summary>
        private string operationString = IxdeLia.Wpf.Common.Extensions.IconGlyph.CalculatorAddition.ToString();
        private ArithmeticOperator arithmeticOperator;
        private bool readOnly;
        private bool operationResult;
        private bool operationBeginning;
        private bool showOperation;

        public string Content
        {
            get => content;
            set => SetProperty(ref content, value);
        }

        public string OperationString
        {
            get => operationString;
            set => SetProperty(ref operationString, value);
        }

        public ArithmeticOperator ArithmeticOperator
        {
            get => arithmeticOperator;
            set
            {
                // Assigning the current operator leaves OperationString untouched. Listeners are
                // notified through the OperationString change only, never for ArithmeticOperator
                // itself.
                if (arithmeticOperator != value)
                {
                    arithmeticOperator = value;
                    OperationString = arithmeticOperator.GetOperatorSymbol();
                }
            }
        }

        public bool ReadOnly
        {
            get => readOnly;
            set => SetProperty(ref readOnly, value);
        }

        public bool OperationResult
        {
            get => operationResult;
            set => SetProperty(ref operationResult, value);
        }

        public bool OperationBeginning
        {
            get => operationBeginning;
            set => SetProperty(ref operationBeginning, value);
        }

        public bool ShowOperation
        {
            get => showOperation;
            set => SetProperty(ref showOperation, value);
        }
    }
}
