/*
 * A text box that keeps the real characters in Password and shows a bullet for each one in Text.
 * Every edit is applied by hand to both strings at the same index range, taken from the visible
 * selection, so the two must stay equally long. Typed text goes through OnTextInput, pasted text
 * through a pasting handler, and Backspace and Delete through OnPreviewKeyDown, while Enter and
 * Space are swallowed. The two commands rewrite Text from Password, showing either the plain
 * characters or bullets again.
 */
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxdeLia.Wpf.CustomControls
{
    public class PasswordField : TextBox
    {
        /// <summary>
        /// Registered without metadata, so it defaults to a zero Thickness.
        /// </summary>
        public static readonly DependencyProperty MaskCommandPaddingProperty = DependencyProperty.Register(
            nameof(MaskCommandPadding), typeof(Thickness), typeof(PasswordField));

        public static readonly DependencyProperty
            BottomBorderBrushProperty = DependencyProperty.Register(nameof(BottomBorderBrush),
                typeof(SolidColorBrush), typeof(PasswordField), new PropertyMetadata(null));

        public static readonly DependencyProperty BottomBorderThicknessProperty =
            DependencyProperty.Register(nameof(BottomBorderThickness), typeof(Thickness), typeof(PasswordField),
                new PropertyMetadata(default(Thickness)));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(CornerRadius), typeof(PasswordField), new PropertyMetadata(default(CornerRadius)));

        public static readonly DependencyProperty IconButtonStyleProperty = DependencyProperty.Register(
            nameof(IconButtonStyle), typeof(Style), typeof(PasswordField), new PropertyMetadata(null));

        public static readonly DependencyProperty NoClearButtonProperty = DependencyProperty.Register(
            nameof(NoClearButton), typeof(bool), typeof(PasswordField), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to empty rather than null, so the Remove and Insert calls on it work before
        /// anything is typed.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(PasswordField), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Internal, yet reachable through the public properties below; the constructor sets both
        /// to relay commands.
        /// </summary>
        internal static readonly DependencyProperty UnmaskCommandProperty = DependencyProperty.Register(
            nameof(UnmaskCommand), typeof(ICommand), typeof(PasswordField), new PropertyMetadata(null));

        internal static readonly DependencyProperty MaskCommandProperty = DependencyProperty.Register(
            nameof(MaskCommand), typeof(ICommand), typeof(PasswordField), new PropertyMetadata(null));


        static PasswordField()
        {
            // Points the default style key at this type so its own style and template apply
            // instead of the TextBox ones.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordField),
                new FrameworkPropertyMetadata(typeof(PasswordField)));
        }

        public PasswordField()
        {
            UnmaskCommand = new RelayCommand(delegate
            {
                // Shows the real password; later typing still inserts a bullet, so masked and
                // plain characters can end up mixed in Text.
                SetValue(TextProperty, Password);
                // The caret goes to the end, since the whole Text was just replaced.
                CaretIndex = Text.Length;
            });
            MaskCommand = new RelayCommand(delegate
            {
                // One bullet per Password character, which also hides again any plain characters
                // left over from unmasking.
                SetValue(TextProperty, new string('•', Password.Length));
                CaretIndex = Text.Length;
            });
            // Pasted text goes into both strings at the caret, as typed text does.
            DataObject.AddPastingHandler(this, (sender, e) =>
            {
                // Cancelling stops the box from inserting the clipboard text itself, which would
                // show it unmasked and leave Password out of step.
                e.CancelCommand();
                // Only Unicode text is taken; data in other formats is dropped.
                if (e.DataObject.GetData(DataFormats.UnicodeText) is string pasted)
                {
                    ReplaceSelection(pasted);
                }
            });
        }

        /// <summary>
        /// Input replaces the selection, or goes in at the caret, in both Password and Text.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Marking the input handled keeps the base TextBox from inserting the characters as
            // well.
            e.Handled = true;
            ReplaceSelection(e.Text);
        }

        private void ReplaceSelection(string input)
        {
            // Copied before any change, since the same range is cut from both strings. Example:
            // Password "abc", Text "•••", selection at 1 of length 1, input "XY": Password becomes
            // "aXYc", Text becomes "••••" and the caret lands at 3.
            int selectionStart = SelectionStart;
            int selectionLength = SelectionLength;
            Password = Password.Remove(selectionStart, selectionLength).Insert(selectionStart, input);
            Text = Text.Remove(selectionStart, selectionLength).Insert(selectionStart, new string('•', input.Length));
            CaretIndex = selectionStart + input.Length;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter and Space are swallowed, so neither can be typed; pasted text is not filtered
            // and may still contain spaces.
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            // Backspace and Delete are handled by hand so the same range is removed from both
            // strings.
            if ((e.Key == Key.Back || e.Key == Key.Delete) && Password.Length > 0)
            {
                // Reached only while Password is not empty; otherwise these keys fall through to
                // normal TextBox handling. A selection is removed whole by either key.
                if (SelectionLength > 0)
                {
                    int selectionStart = SelectionStart;
                    Password = Password.Remove(selectionStart, SelectionLength);
                    Text = Text.Remove(selectionStart, SelectionLength);
                    CaretIndex = selectionStart;
                    e.Handled = true;
                }
                else if (e.Key == Key.Back && CaretIndex > 0)
                {
                    // Example: caret at 2 in "abc" removes "b", leaving "ac" with the caret at 1.
                    int index = CaretIndex;
                    Password = Password.Remove(index - 1, 1);
                    Text = Text.Remove(index - 1, 1);
                    CaretIndex = index - 1;
                    e.Handled = true;
                }
                else if (e.Key == Key.Delete && CaretIndex < Password.Length)
                {
                    // Removes the character just after the caret, which stays where it is.
                    int index = CaretIndex;
                    Password = Password.Remove(index, 1);
                    Text = Text.Remove(index, 1);
                    CaretIndex = index;
                    e.Handled = true;
                }
            }

            // Keys not handled above, such as the arrows, keep their usual behaviour and move the
            // caret or selection that later edits index into.
            base.OnPreviewKeyDown(e);
        }

        public ICommand UnmaskCommand
        {
            get => (ICommand)GetValue(UnmaskCommandProperty);
            set => SetValue(UnmaskCommandProperty, value);
        }

        public ICommand MaskCommand
        {
            get => (ICommand)GetValue(MaskCommandProperty);
            set => SetValue(MaskCommandProperty, value);
        }

        /// <summary>
        /// The real characters; Text holds what is displayed, which is bullets or, after unmasking,
        /// these same characters.
        /// </summary>
        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public SolidColorBrush BottomBorderBrush
        {
            get => (SolidColorBrush)GetValue(BottomBorderBrushProperty);
            set => SetValue(BottomBorderBrushProperty, value);
        }

        public Thickness MaskCommandPadding
        {
            get => (Thickness)GetValue(MaskCommandPaddingProperty);
            set => SetValue(MaskCommandPaddingProperty, value);
        }

        public Thickness BottomBorderThickness
        {
            get => (Thickness)GetValue(BottomBorderThicknessProperty);
            set => SetValue(BottomBorderThicknessProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Style IconButtonStyle
        {
            get => (Style)GetValue(IconButtonStyleProperty);
            set => SetValue(IconButtonStyleProperty, value);
        }

        public bool NoClearButton
        {
            get => (bool)GetValue(NoClearButtonProperty);
            set => SetValue(NoClearButtonProperty, value);
        }
    }
}
