/*
 * Input values for one check box view model; a null label falls back to the name, and items start
 * unchecked and enabled unless told otherwise.
 */
namespace IxdeLia.Wpf.CustomControls.ListBoxes.Models
{
    public class CheckBoxModel
    {
        internal string name;
        internal string label;
        internal bool? isChecked;
        internal bool isEnabled;

        public CheckBoxModel(string name, string label = null, bool? isChecked = false, bool isEnabled = true)
        {
            this.name = name;
            this.label = label ?? name;
            this.isChecked = isChecked;
            this.isEnabled = isEnabled;
        }
    }
}
