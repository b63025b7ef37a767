/*
 * Code-behind for a dialog that lists folders the scan could not enter. Assigning
 * RestrictedFolders copies the string into RestrictedFoldersTextBlock through the property-changed
 * callback, and the OK button closes the dialog.
 */
using System.Windows;
using IxdeLia.Wpf.CustomControls;
using IxdeLia.Wpf.Common.Helpers;

namespace IxdeLia.WorkbookScanner.Views
{
    public partial class AccessRestrictedDialog : IxdeLiaDialog
    {
        /// <summary>
        /// The default is null, and the callback fires only when a value different from the current
        /// one is assigned, so assigning null again leaves the text unchanged.
        /// </summary>
        public static readonly DependencyProperty RestrictedFoldersProperty = DependencyProperty.Register(nameof(RestrictedFolders),
                                                                                                          typeof(string),
                                                                                                          typeof(IxdeLiaDialog),
                                                                                                          new PropertyMetadata(null, OnRestrictedFoldersChanged));
        public string RestrictedFolders
        {
            get => (string)GetValue(RestrictedFoldersProperty);
            set => SetValue(RestrictedFoldersProperty, value);
        }

        public AccessRestrictedDialog()
        {
            InitializeComponent();
        }

        private static void OnRestrictedFoldersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                // Guards against the callback firing on another IxdeLiaDialog, since the property
                // is registered with IxdeLiaDialog as owner.
                if (d is not AccessRestrictedDialog changedAccessRestrictedDialog)
                {
                    return;
                }

                // The string is copied as it is, so a newline-joined list shows one folder per
                // line.
                changedAccessRestrictedDialog.RestrictedFoldersTextBlock.Text = (string)e.NewValue;
            }, nameof(OnRestrictedFoldersChanged));
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
