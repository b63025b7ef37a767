/*
 * Keeps a calculator tape as an observable list of rows, each holding formatted number text and
 * the operator that joins it to the previous row. Rows come from pasted or selected strings, from
 * keys passed in through UpdateKeys and then KeyDownCommand, and from the operator commands, which
 * only change the operator given to later rows. Recalculate parses every row's text again, feeds
 * the operands and group breaks into the calculation service, then clears the list and rebuilds it
 * from the service's output with formatted result rows. The service keeps state between
 * AddCalculation and Calculate, so each run ends with ResetCalculations, also when it fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ObreLix.Models;
using ObreLix.Models.Enum;
using ObreLix.Properties;
using ObreLix.Services.Calculator;
using ObreLix.Services.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels.Controls
{
    public class CalculatorViewModel : ObservableObject
    {
        #region Members

        private readonly ILogger logger;
        /// <summary>
        /// Holds operands and requested breaks between AddCalculation and Calculate; TryCalculate
        /// resets it after every run, whether the run succeeds or throws.
        /// </summary>
        private readonly ICalculationService calculationService;

        /// <summary>
        /// Row Content is the only stored value: it holds display text, and TryCalculate parses it
        /// back to a decimal on every run, so a row shown in exponential form is recomputed from
        /// that rounded text.
        /// </summary>
        private ObservableCollection<CalculationItemViewModel> calculationItems = new ObservableCollection<CalculationItemViewModel>();

        /// <summary>
        /// Fallback with ten digits after the point, used when the "N" text is longer than
        /// MAX_CHARS_IN_DISPLAY; e.g. 1234567890123456.78 gives "1,234,567,890,123,456.78" (25
        /// chars) under an en-US culture, so it is shown as "1.2345678901E+018".
        /// </summary>
        private const string NUMBER_FORMAT = "E10";
        private const string DEFAULT_NUMBER_FORMAT = "N";
        private const string ERROR_OVERFLOW = "OUT OF RANGE";
        private const int MAX_CHARS_IN_DISPLAY = 20;

        /// <summary>
        /// Invoked by Clear after the rows are removed and the operator is reset to Addition.
        /// </summary>
        public Action OnClearCalculator;

        #endregion

        #region Properties

        public ObservableCollection<CalculationItemViewModel> CalculationItems
        {
            get => calculationItems;
            set => SetProperty(ref calculationItems, value);
        }

        /// <summary>
        /// Set through UpdateKeys; ExecuteKeyCommand dispatches on it, and AddOperands reads it to
        /// decide whether to append (Ctrl held) or start a new tape.
        /// </summary>
        private Key currentKey;

        public Key CurrentKey
        {
            get => currentKey;
            set => SetProperty(ref currentKey, value);
        }

        /// <summary>
        /// Starts false from the constructor; Backspace and Shift+Return handling set it true, and
        /// nothing in this class sets it false again.
        /// </summary>
        private bool isActive;

        public bool IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value);
        }

        private bool isShiftButtonPressed;

        public bool IsShiftButtonPressed
        {
            get => isShiftButtonPressed;
            set => SetProperty(ref isShiftButtonPressed, value);
        }

        /// <summary>
        /// Index into CalculationItems used by Backspace handling; this class only decrements it
        /// after a removal and clamps it at 0.
        /// </summary>
        private int currentLineIndex;

        public int CurrentLineIndex
        {
            get => currentLineIndex;
            set => SetProperty(ref currentLineIndex, value);
        }

        private string instruction;

        public string Instruction
        {
            get => instruction;
            set => SetProperty(ref instruction, value);
        }

        /// <summary>
        /// Operator given to rows added without an explicit one: the blank row from Shift+Return,
        /// values passed to OnPasteOperand and operands added through the public AddOperands.
        /// </summary>
        private ArithmeticOperator activeOperator;

        public ArithmeticOperator ActiveOperator
        {
            get => activeOperator;
            set => SetProperty(ref activeOperator, value);
        }

        private bool showInstruction;

        public bool ShowInstruction
        {
            get => showInstruction;
            set => SetProperty(ref showInstruction, value);
        }

        private ICommand closeWindow;

        public ICommand CloseWindow
        {
            get => closeWindow;
            set => SetProperty(ref closeWindow, value);
        }

        private ICommand addCommand;

        /// <summary>
        /// Each command is created on first access and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand AddCommand => addCommand ?? (addCommand = new RelayCommand
            (() => { SetActiveOperator(ArithmeticOperator.Addition); }));

        private ICommand subtractCommand;

        public ICommand SubtractCommand => subtractCommand ?? (subtractCommand = new RelayCommand(() =>
        {
            SetActiveOperator(ArithmeticOperator.Subtraction);
        }));

        private ICommand multiplyCommand;

        public ICommand MultiplyCommand => multiplyCommand ?? (multiplyCommand = new RelayCommand
            (() => { SetActiveOperator(ArithmeticOperator.Multiplication); }));

        private ICommand divideCommand;

        public ICommand DivideCommand => divideCommand ?? (divideCommand = new RelayCommand
            (() => { SetActiveOperator(ArithmeticOperator.Division); }));

        private ICommand percentCommand;

        public ICommand PercentCommand => percentCommand ?? (percentCommand = new RelayCommand(() =>
        {
            // Clear runs AddCommand, which resets the operator to Addition, so Percentage has to
            // be set afterwards or it would be overwritten.
            ClearCommand.Execute(null);
            SetActiveOperator(ArithmeticOperator.Percentage);
        }));

        private ICommand clearCommand;

        public ICommand ClearCommand => clearCommand ?? (clearCommand = new RelayCommand(Clear));

        private ICommand recalculateCommand;

        public ICommand RecalculateCommand => recalculateCommand ?? (recalculateCommand = new RelayCommand(Recalculate));

        private ICommand keyDownCommand;

        public ICommand KeyDownCommand => keyDownCommand ?? (keyDownCommand = new RelayCommand(ExecuteKeyCommand));

        private Action<string> onPasteOperand;

        /// <summary>
        /// The delegate reads ActiveOperator when invoked, not when created, so a pasted value
        /// takes whatever operator is active at paste time.
        /// </summary>
        public Action<string> OnPasteOperand =>
            onPasteOperand ?? (onPasteOperand = new Action<string>(AddSelectionInputToComputation));

        #endregion

        #region Constructors

        public CalculatorViewModel(ICalculationService _calculationService, ILogger _logger) : base()
        {
            calculationService = _calculationService;
            logger = _logger;
            IsActive = false;

            // Runs after the dependencies are stored; it starts an empty tape with Addition and
            // the standard instruction shown.
            InitializeObject();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the keyboard key value and SHIFT key state
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isShift"></param>
        public void UpdateKeys(Key key, bool isShift)
        {
            // Must run before KeyDownCommand executes, since ExecuteKeyCommand reads only these
            // two stored values.
            CurrentKey = key;
            IsShiftButtonPressed = isShift;
        }

        /// <summary>
        /// Adds a list of operands to the CalculationItems collection.
        /// </summary>
        /// <param name="values"></param>
        public void AddOperands(List<string> values)
        {
            // Holding either Ctrl key appends the new operands to the current tape; any other key
            // last passed to UpdateKeys starts a new tape.
            var shouldReset = CurrentKey != Key.LeftCtrl && CurrentKey != Key.RightCtrl;
            AddOperands(values, ActiveOperator, shouldReset);

            var result = CalculationItems.LastOrDefault();
            if (result != null && result.ArithmeticOperator != ArithmeticOperator.Equal)
            {
                result.ShowOperation = true;
            }

            if (ShowInstruction)
            {
                ShowInstruction = !ShowInstruction;
            }

            // Recalculate rebuilds the whole list, so the rows just added are replaced by the
            // service's output.
            RecalculateCommand.Execute(null);
        }

        /// <summary>
        /// Calculate the deviation of the results after summation of the list of values
        /// </summary>
        /// <param name="values"></param>
        public void CalculateDeviation(List<string> values)
        {
            // The first value is the stated sum and the rest are operands, so two operands plus
            // the sum are the minimum.
            if (values.Count < 3)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "To calculate deviation, at least two operands and result are required"));
                return;
            }

            ShowInstruction = false;
            Deviation(values);
        }

        /// <summary>
        /// Initializes and affirm the default operator initializes the active calculations
        /// </summary>
        public void InitializeObject()
        {
            // Only the enum's default value is replaced, so an operator already chosen survives a
            // re-initialization.
            if (ActiveOperator == default)
            {
                ActiveOperator = ArithmeticOperator.Addition;
            }

            CalculationItems.Clear();

            RefreshInstructionMessage();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Add a new operand to the CalculationItems collection
        /// </summary>
        /// <param name="value">Operand</param>
        /// <param name="arithmeticOperator">Defined understood operator between operands</param>
        private void AddOperand(string value, ArithmeticOperator arithmeticOperator)
        {
            try
            {
                // NumberStyles.Any accepts group separators, currency symbols, exponents and
                // parentheses, so text produced by FormatNumber parses back. Blank or unparsable
                // input adds nothing and logs nothing.
                if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out var operand))
                {
                    var content = FormatNumber(operand);
                    CalculationItems.Add(new CalculationItemViewModel
                    {
                        Content = content,
                        ArithmeticOperator = arithmeticOperator
                    });
                }
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(AddOperand)}", e));
            }
        }

        /// <summary>
        /// Add a new operand to the CalculationItems collection
        /// </summary>
        /// <param name="value">Operand</param>
        /// <param name="arithmeticOperator">Defined understood operator between operands</param>
        private void AddOperand(decimal value, ArithmeticOperator arithmeticOperator)
        {
            try
            {
                var content = FormatNumber(value);
                CalculationItems.Add(new CalculationItemViewModel
                {
                    Content = content,
                    ArithmeticOperator = arithmeticOperator
                });
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(AddOperand)}", e));
            }
        }

        /// <summary>
        /// Try to parse an operand
        /// Used for operation calculations
        /// </summary>
        /// <param name="value"></param>
        /// <param name="operand"></param>
        /// <returns></returns>
        private bool TryParseOperand(string value, out decimal operand)
        {
            // Same parse rules as the entry points that add rows, so any row accepted there is
            // accepted here; on failure operand is set to 0.
            if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out operand))
            {
                return true;
            }
            operand = default;
            return false;
        }

        /// <summary>
        /// Adds a list of operands to the CalculationItems collection
        /// </summary>
        /// <param name="values">List of operands</param>
        /// <param name="arithmeticOperator">Defined understood operator between operands</param>
        /// <param name="shouldReset">Whether the current calculation is cleared first</param>
        private void AddOperands(List<string> values, ArithmeticOperator arithmeticOperator, bool shouldReset)
        {
            if (shouldReset)
            {
                CalculationItems.Clear();
            }
            // Rows already in the active calculation count toward the percentage limit; e.g. with
            // one operand after the last result, only one more value is taken.
            var numberOfOperands = OperandsInActiveCalculation();
            foreach (var value in values)
            {
                // A percentage uses at most two operands: with an empty tape and values a, b, c,
                // only a and b are added before the loop returns.
                if (arithmeticOperator == ArithmeticOperator.Percentage && numberOfOperands >= 2)
                {
                    return;
                }

                AddSelectionInputToComputation(value, arithmeticOperator);
                numberOfOperands++;
            }
        }

        /// <summary>
        /// Formats a number using the current culture info and 'N' for at least 2 decimal points
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string FormatNumber(decimal value)
        {
            // "N" adds group separators and the culture's default number of decimals; the length
            // check counts those separators too.
            var resultAsString = value.ToString(DEFAULT_NUMBER_FORMAT, CultureInfo.CurrentCulture);
            if (resultAsString.Length > MAX_CHARS_IN_DISPLAY)
            {
                return value.ToString(NUMBER_FORMAT, CultureInfo.CurrentCulture);
            }
            return resultAsString;
        }

        /// <summary>
        /// Compares a stated sum (first value) against the computed sum of the rest. The operands
        /// are summed once, then the stated sum is appended as a group start (None) and the
        /// computed total under Subtraction; e.g. 10, 3, 6 gives 3 + 6 = 9, then a group reading 10
        /// − 9.
        /// </summary>
        private void Deviation(List<string> values)
        {
            var numberSum = values.First();
            var operands = values.Skip(1).ToList();

            AddOperands(operands, ArithmeticOperator.Addition, shouldReset: true);
            var wasCalculated = TryCalculate(out var calculationItems);
            if (!wasCalculated)
            {
                return;
            }
            // TryCalculate only reads the rows, so the list still holds just the operands here and
            // the last service item is expected to be their total.
            var calculationResult = calculationItems.LastOrDefault();

            if (calculationResult == null || calculationResult.Operator != ArithmeticOperator.Equal)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during calculation of sum"));
                return;
            }
            // numberSum is parsed from its string; if it does not parse, only the subtraction row
            // is added.
            AddOperand(numberSum, ArithmeticOperator.None);
            AddOperand(calculationResult.Amount, ArithmeticOperator.Subtraction);

            Recalculate();
        }

        /// <summary>
        /// Addition and Percentage show their own instruction text; any other operator hides it.
        /// </summary>
        private void RefreshInstructionMessage()
        {
            if (ActiveOperator == ArithmeticOperator.Addition)
            {
                if (!ShowInstruction)
                {
                    ShowInstruction = true;
                }
                Instruction = Properties.Resources.Calculator_Instruction;
            }
            else if (ActiveOperator == ArithmeticOperator.Percentage)
            {
                if (!ShowInstruction)
                {
                    ShowInstruction = true;
                }
                Instruction = Properties.Resources.Calculator_PercentageInstruction;
            }
            else
            {
                ShowInstruction = false;
            }
        }

        /// <summary>
        /// Walks the rows in order, skipping blank or unparsable ones, and passes each operand to
        /// the service. A group break is requested at each result row and wherever a row's operator
        /// differs from the previous row's, unless that one is None; result rows themselves are not
        /// passed as operands.
        /// </summary>
        private bool TryCalculate(out IEnumerable<CalculationItem> calculationItems)
        {
            bool wasPreviousOperationResult = false;
            try
            {
                // resultStep is one more than the number of rows not passed to the service so far,
                // so i - resultStep is the service index of the last operand added. E.g. rows 5,
                // 3, =8, 2 request a break after service index 1 (2 - 1), then 2 becomes service
                // index 2.
                int resultStep = 1;
                for (int i = 0; i < CalculationItems.Count; i++)
                {
                    var itemVM = CalculationItems[i];

                    if (string.IsNullOrEmpty(itemVM.Content))
                    {
                        resultStep++;
                        continue;
                    }

                    var isParsedSuccessfully = TryParseOperand(itemVM.Content, out var operand);
                    if (!isParsedSuccessfully)
                    {
                        resultStep++;
                        continue;
                    }

                    var arithmeticOperator = itemVM.ArithmeticOperator;

                    if (itemVM.OperationResult)
                    {
                        wasPreviousOperationResult = true;
                        calculationService.RequestResultAfterIndex(i - resultStep); // first operand should be specified as 0
                        resultStep++;
                    }
                    else
                    {
                        // Directly after a result row no further break is requested, since one was
                        // just requested for that row.
                        if (!wasPreviousOperationResult && i > 0)
                        {
                            var previousOperator = CalculationItems[i - 1].ArithmeticOperator;
                            // E.g. rows 5 (Addition), 3 (Addition), 4 (Multiplication): at i = 2
                            // the change requests a result after service index 1, so 4 starts a
                            // new group. A row after a None row never triggers a break.
                            if (previousOperator != ArithmeticOperator.None && previousOperator != arithmeticOperator)
                            {
                                calculationService.RequestResultAfterIndex(i - resultStep);
                                resultStep++;
                            }
                        }

                        wasPreviousOperationResult = false;
                        calculationService.AddCalculation(operand, arithmeticOperator);
                    }
                }
                // Calculate must follow all AddCalculation and RequestResultAfterIndex calls; the
                // reset keeps these inputs out of the next run.
                calculationItems = calculationService.Calculate();
                calculationService.ResetCalculations();
                return true;
            }
            catch (Exception e)
            {
                // Reset also on failure, so partial input from an aborted loop does not reach the
                // next run.
                calculationService.ResetCalculations();
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(TryCalculate)}", e));
            }
            calculationItems = Enumerable.Empty<CalculationItem>();
            return false;
        }

        /// <summary>
        /// On failure appends an error row and leaves the existing rows as they are; on success
        /// replaces all rows with the service output.
        /// </summary>
        private void Recalculate()
        {
            try
            {
                var wasCalculated = TryCalculate(out var calculationItems);
                if (!wasCalculated)
                {
                    // A run that fails again while the last row already shows the error adds no
                    // second error row.
                    if (CalculationItems.LastOrDefault().Content != ERROR_OVERFLOW)
                    {
                        CalculationItems.Add(CreateErrorResult());
                    }
                    return;
                }

                // The old rows are discarded; the list is rebuilt only from the service output.
                CalculationItems.Clear();

                foreach (var calculationItem in calculationItems)
                {
                    // Each Equal item becomes a read-only result row, and the row before it is
                    // flagged to show its operator.
                    if (calculationItem.Operator == ArithmeticOperator.Equal)
                    {
                        var resultAsString = FormatNumber(calculationItem.Amount);
                        var lastResult = CalculationItems.LastOrDefault();
                        if (lastResult != null)
                        {
                            lastResult.ShowOperation = true;
                        }
                        CalculationItems.Add(CreateEqualResult(resultAsString));
                    }
                    else
                    {
                        CalculationItems.Add(CreateOperatorItem(calculationItem));
                    }
                }
                calculationService.ResetCalculations();
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(RecalculateCommand)}", e));
                CalculationItems.Add(CreateErrorResult());
            }
        }

        /// <summary>
        /// A None operator marks the first row of a group.
        /// </summary>
        private CalculationItemViewModel CreateOperatorItem(CalculationItem calculationItem) => new CalculationItemViewModel
        {
            Content = FormatNumber(calculationItem.Amount),
            ArithmeticOperator = calculationItem.Operator,
            OperationBeginning = calculationItem.Operator == ArithmeticOperator.None
        };

        private static CalculationItemViewModel CreateEqualResult(string resultAsString) => new CalculationItemViewModel
        {
            Content = resultAsString,
            ArithmeticOperator = ArithmeticOperator.Equal,
            OperationResult = true,
            ReadOnly = true,
            ShowOperation = true,
        };

        /// <summary>
        /// Built like a result row, so IsCalculationResult and OperandsInActiveCalculation treat it
        /// as the end of a calculation.
        /// </summary>
        private static CalculationItemViewModel CreateErrorResult() => new CalculationItemViewModel()
        {
            Content = ERROR_OVERFLOW,
            ArithmeticOperator = ArithmeticOperator.Equal,
            OperationResult = true,
            ShowOperation = true,
            ReadOnly = true,
        };

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each Shift condition applies only to its own key.
        /// On a US layout unshifted OemPlus is '=', while Shift with OemPlus, D8 and D5 gives '+',
        /// '*' and '%'; the unshifted OemPlus case is tested before the addition case. Keys not
        /// listed do nothing.
        /// </summary>
        private void ExecuteKeyCommand()
        {
            if (CurrentKey == Key.Return)
            {
                if (IsShiftButtonPressed)
                {
                    AddNewLineToCalculation();
                }
                else
                {
                    Recalculate();
                }
            }
            else if (CurrentKey == Key.OemPlus && !IsShiftButtonPressed)
            {
                Recalculate();
            }
            else if (CurrentKey == Key.Add || CurrentKey == Key.OemPlus && IsShiftButtonPressed)
            {
                SetActiveOperator(ArithmeticOperator.Addition);
            }
            else if (CurrentKey == Key.OemMinus || CurrentKey == Key.Subtract)
            {
                SetActiveOperator(ArithmeticOperator.Subtraction);
            }
            else if (CurrentKey == Key.Multiply || CurrentKey == Key.D8 && IsShiftButtonPressed)
            {
                SetActiveOperator(ArithmeticOperator.Multiplication);
            }
            else if (CurrentKey == Key.Divide || CurrentKey == Key.Oem2 && IsShiftButtonPressed)
            {
                SetActiveOperator(ArithmeticOperator.Division);
            }
            else if (CurrentKey == Key.D5 && IsShiftButtonPressed)
            {
                SetActiveOperator(ArithmeticOperator.Percentage);
            }
            else if (CurrentKey == Key.Back)
            {
                RemoveItemOrLine();
            }
        }

        /// <summary>
        /// Removes the row at CurrentLineIndex only when its text is blank, then moves the index up
        /// one, clamped at 0; a row with content is kept, but IsActive is still set.
        /// </summary>
        private void RemoveItemOrLine()
        {
            if (CalculationItems != null && CalculationItems.Count > 0
                && CurrentLineIndex > -1 && string.IsNullOrWhiteSpace(CalculationItems[CurrentLineIndex].Content))
            {
                CalculationItems.RemoveAt(CurrentLineIndex);
                CurrentLineIndex--;
                if (CurrentLineIndex == -1)
                {
                    CurrentLineIndex = 0;
                }
            }
            IsActive = true;
        }

        /// <summary>
        /// Formats the last typed value, hides the operator marker on the previous last row unless
        /// it is a result, and appends a blank row with the active operator; if the last row is
        /// already blank no second one is added.
        /// </summary>
        private void AddNewLineToCalculation()
        {
            if (ShowInstruction)
            {
                ShowInstruction = !ShowInstruction;
            }

            FormatManualInput();

            var prevLastItem = CalculationItems.LastOrDefault();

            if (prevLastItem != null && !prevLastItem.OperationResult)
            {
                prevLastItem.ShowOperation = false;
            }

            if (CalculationItems.Count == 0 || !string.IsNullOrEmpty(CalculationItems.LastOrDefault()?.Content))
            {
                CalculationItems.Add(new CalculationItemViewModel
                {
                    Content = string.Empty,
                    ArithmeticOperator = ActiveOperator,
                    ShowOperation = true,
                });
            }

            IsActive = true;
        }

        private void AddSelectionInputToComputation(string value)
        {
            AddSelectionInputToComputation(value, ActiveOperator);
        }

        /// <summary>
        /// Same parse rules as AddOperand(string), but without exception handling.
        /// </summary>
        private void AddSelectionInputToComputation(string value, ArithmeticOperator arithmeticOperator)
        {
            if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out var operand))
            {
                var content = FormatNumber(operand);
                CalculationItems.Add(new CalculationItemViewModel
                {
                    Content = content,
                    ArithmeticOperator = arithmeticOperator
                });
            }
        }

        /// <summary>
        /// Rewrites the last row's text in display format; skipped when IsCalculationResult counts
        /// that row as a result, which includes an empty list (index -1).
        /// </summary>
        private void FormatManualInput()
        {
            var lastIndex = CalculationItems.Count - 1;
            if (IsCalculationResult(lastIndex))
            {
                return;
            }

            var value = CalculationItems.LastOrDefault()?.Content;
            if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, NumberStyles.Any,
                CultureInfo.CurrentCulture, out var operand))
            {
                var content = FormatNumber(operand);
                CalculationItems[CalculationItems.Count - 1].Content = content;
            }
        }

        /// <summary>
        /// lastResultIndex is one past the last result row, or 1 when there is none, since
        /// LastOrDefault yields 0. E.g. with a result at index 4, indices up to 5 count; with no
        /// result, indices 0 and 1 count, so a single typed row is left as typed.
        /// </summary>
        private bool IsCalculationResult(int currentIndex)
        {
            var lastResultIndex = CalculationItems.Select((item, index) => new { item, index })
                .Where(x => x.item.OperationResult)
                .Select(x => x.index)
                .LastOrDefault() + 1;
            return currentIndex <= lastResultIndex;
        }

        /// <summary>
        /// Unlike RefreshInstructionMessage, Addition here hides the instruction; only Percentage
        /// shows one.
        /// </summary>
        private void SetActiveOperator(ArithmeticOperator arithmeticOperator)
        {
            ActiveOperator = arithmeticOperator;
            if (arithmeticOperator == ArithmeticOperator.Percentage)
            {
                Instruction = Properties.Resources.Calculator_PercentageInstruction;
                ShowInstruction = true;
            }
            else
            {
                ShowInstruction = false;
            }
        }

        /// <summary>
        /// Order: rows cleared, operator reset to Addition through AddCommand, listener notified,
        /// then instruction hidden.
        /// </summary>
        private void Clear()
        {
            CalculationItems.Clear();
            AddCommand.Execute(null);
            OnClearCalculator?.Invoke();
            ShowInstruction = false;
        }

        /// <summary>
        /// Counts rows after the last result row, counting that result row itself as 1. E.g. rows
        /// 5, 3, =8, 2 give 2; an empty list gives 0.
        /// </summary>
        private int OperandsInActiveCalculation()
        {
            if (CalculationItems?.Count == 0)
            {
                return 0;
            }
            int stop = 0;
            foreach (var item in CalculationItems)
            {
                if (item.OperationResult)
                {
                    stop = 1;
                }
                else
                {
                    stop++;
                }
            }
            return stop;
        }
        #endregion
    }
}
