/*
 * Lists drop positions relative to a target: none, before or after.
 */
namespace IxdeLia.Wpf.CustomControls.ControlBehaviors
{
    public enum DropType
    {
        None,
        Before,
        After,
    }
}
