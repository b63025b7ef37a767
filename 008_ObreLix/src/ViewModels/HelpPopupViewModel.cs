/*
 * Supplies four help commands for a popup, each of which hands a string from the project's
 * resources to the operating system shell so its default handler opens it. Each command is built
 * the first time its property is read and is then cached in a private field, so repeated bindings
 * get the same instance. The commands share no other state and need no call order.
 */
using ObreLix.Properties;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using System.Windows.Input;

namespace ObreLix.ViewModels
{
    public class HelpPopupViewModel : ObservableObject
    {
        /// <summary>
        /// Cached command instances, each null until the matching property getter first runs.
        /// </summary>
        private ICommand documentationLink;
        private ICommand keyboardShortcutsLink;
        private ICommand legendLink;
        private ICommand feedbackLink;

        public ICommand DocumentationLink
        {
            get
            {
                if (documentationLink == null)
                {
                    documentationLink = new RelayCommand(() =>
                    {
                        // UseShellExecute lets the shell resolve the resource value to its
                        // registered handler; with it off, Process.Start would try to run the
                        // string directly as an executable file.
                        Process.Start(new ProcessStartInfo(Properties.Resources.Help_Documentation_Link) { UseShellExecute = true });
                    });
                }
                return documentationLink;
            }
        }

        public ICommand KeyboardShortcutsLink
        {
            get
            {
                if (keyboardShortcutsLink == null)
                {
                    keyboardShortcutsLink = new RelayCommand(() =>
                    {
                        Process.Start(new ProcessStartInfo(Properties.Resources.Help_Shortcuts_Link) { UseShellExecute = true });
                    });
                }
                return keyboardShortcutsLink;
            }
        }

        public ICommand LegendLink
        {
            get
            {
                if (legendLink == null)
                {
                    legendLink = new RelayCommand(() =>
                    {
                        Process.Start(new ProcessStartInfo(Properties.Resources.Help_Legend_Link) { UseShellExecute = true });
                    });
                }
                return legendLink;
            }
        }

        public ICommand FeedbackLink
        {
            get
            {
                if (feedbackLink == null)
                {
                    feedbackLink = new RelayCommand(() =>
                    {
                        Process.Start(new ProcessStartInfo(Properties.Resources.Help_Feedback_Link) { UseShellExecute = true });
                    });
                }
                return feedbackLink;
            }
        }
    }
}
