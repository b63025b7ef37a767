/*
 * Lists the icons the library can show. Each is tied by a System.ComponentModel
 * DescriptionAttribute to a string of one escaped character, except Empty, whose string has none.
 * The enum's numbers follow declaration order from None = 0, so inserting a member anywhere but
 * the end renumbers every member after it. That matters wherever the numeric value is stored or
 * compared, while appending at the end keeps existing numbers.
 */
using System.ComponentModel;

namespace IxdeLia.Wpf.Common.Extensions
{
    public enum IconGlyph
    {
        /// <summary>
        /// As value 0, None is the default of any IconGlyph field or property left unset, yet it
        /// still carries a character, unlike Empty.
        /// </summary>
        [Description("\uE71A")]
        None,
        [Description("\uE8FB")]
        Accept,
        [Description("\uE710")]
        Add,
        [Description("\uE72B")]
        Back,
        [Description("\uE8FD")]
        BulletedList,
        [Description("\uE8EF")]
        Calculator,
        [Description("\uE948")]
        CalculatorAddition,
        [Description("\uE94A")]
        CalculatorDivide,
        [Description("\uE94C")]
        CalculatorPercentage,
        [Description("\uE949")]
        CalculatorSubtract,
        [Description("\uE711")]
        Cancel,
        [Description("\uE70D")]
        ChevronDown,
        [Description("\uE76C")]
        ChevronRight,
        [Description("\uE972")]
        ChevronDownMed,
        [Description("\uE974")]
        ChevronRightMed,
        [Description("\uE70E")]
        ChevronUp,
        [Description("\uE73A")]
        CheckboxComposite,
        [Description("\uE73E")]
        CheckMark,
        [Description("\uE8BB")]
        ChromeClose,
        [Description("\uE89F")]
        ClosePane,
        [Description("\uE90A")]
        Comment,
        [Description("\uE74D")]
        Delete,
        [Description("\uEC7A")]
        DeveloperTools,
        [Description("\uE8A5")]
        Document,
        [Description("\uE74B")]
        Down,
        [Description("\uE70F")]
        Edit,
        [Description("\uEDE1")]
        Export,
        [Description("\uE71C")]
        Filter,
        [Description("\uE8B7")]
        Folder,
        [Description("\uE72A")]
        Forward,
        [Description("\uE80F")]
        Home,
        [Description("\uF261")]
        Keyboard12Key,
        [Description("\uE71B")]
        Link,
        [Description("\uE712")]
        More,
        [Description("\uE8DE")]
        MoveToFolder,
        [Description("\uE8A0")]
        OpenPane,
        [Description("\uE7B8")]
        Package,
        [Description("\uE8A1")]
        PreviewLink,
        [Description("\uE7B3")]
        RedEye,
        [Description("\uE72C")]
        Refresh,
        [Description("\uE7AD")]
        Rotate,
        [Description("\uE721")]
        Search,
        [Description("\uE713")]
        Setting,
        [Description("\uE74A")]
        Up,
        [Description("\uE898")]
        Upload,
        [Description("\uE7BA")]
        Warning,
        [Description("\uE8A3")]
        ZoomIn,
        [Description("\uE71F")]
        ZoomOut,
        [Description("\uE8C9")]
        Important,
        [Description("\uF142")]
        QuestionMark,
        [Description("\uE840")]
        Pinned,
        [Description("\uEDAD")]
        Asterisk,
        [Description("\uE930")]
        Success,
        [Description("\uE783")]
        Error,
        [Description("\uEA39")]
        ErrorBadge,
        [Description("\uE946")]
        Info,
        [Description("\uE9CE")]
        InfoQuestion,
        [Description("\uE94E")]
        Equals,
        [Description("\uE80A")]
        TiltDown,
        [Description("\uE784")]
        GripperBarVertical,
        [Description("\uE8A7")]
        OpenInNewWindow,
        [Description("\uE724")]
        Send,
        [Description("\uE8B0")]
        Click,
        /// <summary>
        /// HalfAlpha and TextMarkup carry the same Description string, so code that maps a string
        /// back to a member cannot tell them apart.
        /// </summary>
        [Description("\uE97E")]
        HalfAlpha,
        [Description("\uE8AD")]
        Go,
        [Description("\uE97E")]
        TextMarkup,
        [Description("\uED1A")]
        Hide,
        [Description("\uE8E8")]
        FontIncrease,
        [Description("\uE8E7")]
        FontDecrease,
        [Description("\uED67")]
        InkingColorFill,
        /// <summary>
        /// CalculatorMultiply sits near the end, apart from the other Calculator members; moving it
        /// next to them would change its number and the number of every member in between.
        /// </summary>
        [Description("\uE947")]
        CalculatorMultiply,
        /// <summary>
        /// Blank glyph, for controls that show no icon until one is set.
        /// </summary>
        [Description("")]
        Empty
    }
}
