/*
 * Shows an editable page number next to a total. It keeps two string properties, CurrentPage and
 * TotalPages, apart from the CurrentPageNumber text box the user types in. Changes to either
 * property are written straight into the displayed text. The input handlers allow only digits,
 * block Space and paste, cut values above the total down to the total, and turn a lone leading
 * zero into 1. Enter commits the typed text only if it lies between 1 and the total, and losing
 * focus puts the committed value back whenever the two differ.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxdeLia.Wpf.Common;

namespace IxdeLia.Wpf.CustomControls
{
    /// <summary>
    /// Interaction logic for PageNumberBox.xaml.
    /// </summary>
    public partial class PageNumberBox
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to an empty string; any change rewrites the total shown after a " / "
        /// separator.
        /// </summary>
        public static readonly DependencyProperty TotalPagesProperty = DependencyProperty.Register(
            nameof(TotalPages),
            typeof(string),
            typeof(PageNumberBox),
            new PropertyMetadata(string.Empty, OnTotalPagesChanged)
        );

        /// <summary>
        /// Defaults to an empty string; any change copies the value into the editable box,
        /// overwriting what was typed.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            nameof(CurrentPage),
            typeof(string),
            typeof(PageNumberBox),
            new PropertyMetadata(string.Empty, OnCurrentPageChanged)
        );

        #endregion


        #region Props

        /// <summary>
        /// Kept as text but parsed as an int by the input and Enter handlers. A value that does not
        /// parse turns off clamping and makes Enter log an error instead of committing.
        /// </summary>
        public string TotalPages
        {
            get => (string)GetValue(TotalPagesProperty);
            set => SetValue(TotalPagesProperty, value);
        }

        private static void OnTotalPagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PageNumberBox;
            control.TotalPageNumber.Text = " / " + control.TotalPages;
        }

        public string CurrentPage
        {
            get => (string)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PageNumberBox;
            control.CurrentPageNumber.Text = control.CurrentPage;
        }

        #endregion


        #region CTors

        public PageNumberBox()
        {
            InitializeComponent();
        }
        #endregion


        #region Logic

        private void ValidateNumberInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // A non-digit first character is rejected outright; an empty e.Text makes First
                // throw, which the catch logs.
                if (!char.IsDigit(e.Text.First()))
                {
                    e.Handled = true;
                    return;
                }

                var entryText = CurrentPageNumber.Text;
                // The input replaces the selection if there is one; otherwise it is treated as
                // added at the end, so "1" plus typed "5" gives "15".
                if (CurrentPageNumber.SelectedText.Length > 0)
                {
                    entryText = CurrentPageNumber.Text
                        .Remove(CurrentPageNumber.SelectionStart, CurrentPageNumber.SelectionLength)
                        .Insert(CurrentPageNumber.SelectionStart, e.Text);
                }
                else
                {
                    entryText += e.Text;
                }
                
                // If either value fails to parse, for example a digit string too long for Int32,
                // the input is let through unchanged.
                if (!(Int32.TryParse(entryText, out int currentPage) &&
                    Int32.TryParse(TotalPages, out int totalPages)))
                {
                    return;
                }

                // Example: total 12, box "1", typing "5" gives 15, so the box is set to "12" and
                // the keystroke is swallowed.
                if (currentPage > totalPages)
                {
                    currentPage = totalPages;
                    e.Handled = true;
                    SetCurrentPageText(currentPage);
                }
                else if (string.IsNullOrWhiteSpace(CurrentPageNumber.Text) ||
                    CurrentPageNumber.SelectedText == CurrentPageNumber.Text)
                {
                    // A lone 0 typed into an empty or fully selected box becomes "1", so the
                    // number never starts with zero; later zeros, as in "10", pass.
                    if (currentPage == 0)
                    {
                        currentPage = 1;
                        e.Handled = true;
                        SetCurrentPageText(currentPage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and not even that when GetLogger returns null.
                Services.GetLogger()
                    ?.Error("ValidateNumberInput", ex);
            }
        }

        private void SetCurrentPageText(int newPage)
        {
            CurrentPageNumber.Text = newPage.ToString();
            // Puts the caret after the last digit so further typing continues at the end.
            CurrentPageNumber.CaretIndex = CurrentPageNumber.Text.Count();
        }

        private void ValidateSpaceInput(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Services.GetLogger()
                    ?.Error("ValidateSpaceInput", ex);
            }
        }

        private void PreventPasteAction(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Cancelling paste keeps clipboard text from bypassing the digit check.
                if (e.Command == ApplicationCommands.Paste)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Services.GetLogger()
                    ?.Error("PreventPasteAction", ex);
            }
        }

        private void UpdateCurrentPage(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Enter)
                    return;

                // An emptied box is refilled with the committed page, and the Enter is not marked
                // handled.
                if (string.IsNullOrWhiteSpace(CurrentPageNumber.Text))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        CurrentPageNumber.Text = CurrentPage
                    );
                    return;
                }

                e.Handled = true;

                // These parses can throw, for example when TotalPages is empty; the catch then
                // logs and nothing is committed.
                int enteredPage = int.Parse(CurrentPageNumber.Text);
                int totalPages = int.Parse(TotalPages);

                // Example: with total 10, "7" commits, while "0" or "11" leaves CurrentPage as it
                // was and the box keeps the rejected text until focus leaves.
                bool isValidPage = enteredPage <= totalPages && enteredPage != 0;
                if (isValidPage)
                {
                    CurrentPage = CurrentPageNumber.Text;
                }
            }
            catch (Exception ex)
            {
                Services.GetLogger()
                    ?.Error("UpdateCurrentPage", ex);
            }
        }

        private void CurrentPageNumber_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Any uncommitted edit, including an empty box, is dropped here by restoring
            // CurrentPage.
            if (string.IsNullOrWhiteSpace(CurrentPageNumber.Text) || CurrentPageNumber.Text != CurrentPage)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    CurrentPageNumber.Text = CurrentPage
                );
            }
        }
        #endregion
    }
}
