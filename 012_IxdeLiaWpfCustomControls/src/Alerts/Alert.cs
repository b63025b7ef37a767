/*
 * Declares the alert kinds and a control whose only state is four dependency properties: kind,
 * whether it can be dismissed, a close command and message text. The control has no logic of its
 * own. How each kind looks, and what closing does, comes from the style and bindings applied to
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxdeLia.Wpf.CustomControls.Alerts
{
    public enum AlertType
    {
        /// <summary>
        /// This is the first member, so it is the enum's zero value and matches the default of
        /// AlertTypeProperty.
        /// </summary>
        Unknown,
        Success,
        Error,
        Warning,
        Info,
        /// <summary>
        /// No alert is shown, for example once an alert has been closed.
        /// </summary>
        None,
        /// <summary>
        /// An alert that dismisses itself after a set time.
        /// </summary>
        AlertWithTimer,
    }

    public class Alert : Control
    {
        /// <summary>
        /// Defaults to Unknown, so an alert whose kind is never set reports Unknown rather than
        /// None.
        /// </summary>
        public static readonly DependencyProperty AlertTypeProperty = DependencyProperty.Register(
            nameof(AlertType),
            typeof(AlertType),
            typeof(Alert),
            new PropertyMetadata(AlertType.Unknown));

        public static readonly DependencyProperty IsDismissibleProperty = DependencyProperty.Register(
            nameof(IsDismissible),
            typeof(bool),
            typeof(Alert),
            new PropertyMetadata(false));

        /// <summary>
        /// Defaults to null, and the control never invokes it itself, so closing only happens if
        /// something bound to it runs the command.
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            nameof(CloseCommand),
            typeof(ICommand),
            typeof(Alert),
            new PropertyMetadata(null));

        /// <summary>
        /// Defaults to an empty string rather than null, so bindings reading Message get "" until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(Alert),
            new PropertyMetadata(string.Empty));

        public AlertType AlertType
        {
            get => (AlertType)GetValue(AlertTypeProperty);
            set => SetValue(AlertTypeProperty, value);
        }

        public bool IsDismissible
        {
            get => (bool)GetValue(IsDismissibleProperty);
            set => SetValue(IsDismissibleProperty, value);
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
    }
}
