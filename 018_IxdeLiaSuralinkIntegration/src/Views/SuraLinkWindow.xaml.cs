/*
 * Main window of the integration. Once the window source is initialized, it hides the minimize and
 * maximize buttons and sets up background color handling on resize.
 */
using System.Windows;
using IxdeLia.SuralinkIntegration.Extensions;

namespace IxdeLia.SuralinkIntegration.Views
{
    public partial class SuraLinkWindow : Window
    {
        public SuraLinkWindow()
        {
            InitializeComponent();

            SourceInitialized += (s, e) =>
            {
                this.HideMinimizeAndMaximizeButtons();
                this.SetBackgroundColorOnResize();
            };
        }
    }
}
