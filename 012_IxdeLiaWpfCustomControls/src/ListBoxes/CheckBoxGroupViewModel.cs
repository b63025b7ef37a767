/*
 * Group node of the check box tree, holding its children in the inherited Items; it adds only
 * IsExpanded, which FilterAllItems sets to true when a search leaves any direct child visible.
 */
using IxdeLia.Wpf.CustomControls.ListBoxes.Models;
using log4net;

namespace IxdeLia.Wpf.CustomControls.ListBoxes
{
    public class CheckBoxGroupViewModel : CheckBoxBaseViewModel
    {
        private bool isExpanded;

        public CheckBoxGroupViewModel(CheckBoxGroupViewModel checkBoxParentViewModel, CheckBoxModel checkBoxModel, ILog logger)
            : base(checkBoxParentViewModel, checkBoxModel, logger)
        {
        }

        public bool IsExpanded
        {
            get => this.isExpanded;
            set => this.SetProperty(ref this.isExpanded, value);
        }
    }
}
