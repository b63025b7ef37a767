/*
 * Leaf node of the check box tree; it adds nothing, but the tree walks use its type to tell leaves
 * from groups.
 */
using IxdeLia.Wpf.CustomControls.ListBoxes.Models;
using log4net;

namespace IxdeLia.Wpf.CustomControls.ListBoxes
{
    public class CheckBoxListItemViewModel : CheckBoxBaseViewModel
    {
        public CheckBoxListItemViewModel(CheckBoxGroupViewModel checkBoxParentViewModel, CheckBoxModel checkBoxModel, ILog logger)
            : base(checkBoxParentViewModel, checkBoxModel, logger)
        {
        }
    }
}
