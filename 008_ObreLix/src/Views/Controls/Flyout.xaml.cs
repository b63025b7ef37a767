/*
 * A window subclass whose code-behind only builds its markup-declared content in the constructor.
 */
using ObreLix.Resources.CustomComponents;
using ObreLix.Models;
using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    public partial class Flyout : DraggableWhitespaceWindow
    {
        public Flyout()
        {
            InitializeComponent();
        }
    }
}
