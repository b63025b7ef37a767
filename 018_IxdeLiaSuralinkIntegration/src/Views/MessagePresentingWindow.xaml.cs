/*
 * A draggable message window whose header and message text come from dependency properties. Their
 * change callbacks copy each new value into the matching named text block. The OK button runs the
 * bound CancelCommand and then disables itself. Every callback and handler runs its body through
 * ExceptionWrapper.Wrap, passing its own name.
 */
using System.Windows;
using System.Windows.Input;
using IxdeLia.Wpf.Common.Helpers;

namespace IxdeLia.SuralinkIntegration.Views
{
    public partial class MessagePresentingWindow : Window
    {
        public const int TextBlockBetweenMargin = 8;

        /// <summary>
        /// Defaults to an empty string, and each change is pushed into MessageTextBlock by
        /// OnMessageChanged.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(string), typeof(MessagePresentingWindow), new PropertyMetadata(string.Empty, OnMessageChanged));

        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(
            nameof(CancelCommand), typeof(ICommand), typeof(MessagePresentingWindow), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to null, and OnHeaderChanged updates HeaderTextBlock only for string values.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(string), typeof(MessagePresentingWindow), new PropertyMetadata(null, OnHeaderChanged));

        public MessagePresentingWindow()
        {
            InitializeComponent();
        }

        public string Header
        {
            get => (string) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand) GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public string Message
        {
            get => (string) GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(
                () =>
                {
                    if (!(d is MessagePresentingWindow window))
                    {
                        return;
                    }

                    // Only strings pass this check, so setting Header to null returns here and
                    // leaves the text block as it was.
                    if (!(e.NewValue is string newValue))
                    {
                        return;
                    }

                    window.HeaderTextBlock.Text = newValue;

                    // Blank or whitespace-only headers collapse the block so it takes no space.
                    // For example, "  " hides it while "Error" shows it.
                    window.HeaderTextBlock.Visibility = !string.IsNullOrWhiteSpace(newValue)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                },
                nameof(OnHeaderChanged));
        }

        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(
                () =>
                {
                    if (!(d is MessagePresentingWindow window))
                    {
                        return;
                    }

                    // The cast accepts null as well as strings, since the property is typed
                    // string.
                    window.MessageTextBlock.Text = (string) e.NewValue;
                },
                nameof(OnMessageChanged));
        }

        private void MessagePresentingWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ExceptionWrapper.Wrap(
                () =>
                {
                    // Only a left-button press starts a drag, and WPF's DragMove needs the left
                    // button held down.
                    if (e.ChangedButton == MouseButton.Left)
                    {
                        DragMove();
                    }
                },
                nameof(MessagePresentingWindow_OnMouseDown));
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            ExceptionWrapper.Wrap(
                () =>
                {
                    // The command runs before the button is disabled. With no command bound, only
                    // the disabling happens, which still blocks repeated clicks.
                    CancelCommand?.Execute(null);
                    OkButton.IsEnabled = false;
                },
                nameof(OnOkClick));
        }
    }
}
