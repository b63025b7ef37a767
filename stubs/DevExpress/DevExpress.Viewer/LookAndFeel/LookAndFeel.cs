// Stand-in for DevExpress.LookAndFeel (UserLookAndFeel, LookAndFeelHelper) and DevExpress.Skins (SkinManager,
// SkinElement, SkinProductId): a shared look-and-feel object that holds named skin colours and tells its
// listeners when they change.
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Skins;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        internal Dictionary<(SkinProductId, string), SkinElement> Elements { get; } = new Dictionary<(SkinProductId, string), SkinElement>();

        /// <summary>
        /// When true, a control follows <see cref="Default"/> instead of its own settings.
        /// </summary>
        public bool UseDefaultLookAndFeel { get; set; } = true;

        internal UserLookAndFeel ActiveLookAndFeel => UseDefaultLookAndFeel ? Default : this;

        internal event EventHandler StyleChanged;

        internal void OnStyleChanged()
        {
            StyleChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class LookAndFeelHelper
    {
        /// <summary>
        /// Tells every control that follows the default look and feel to apply its (changed) skin elements.
        /// </summary>
        public static void ForceDefaultLookAndFeelChanged()
        {
            UserLookAndFeel.Default.OnStyleChanged();
        }
    }
}

namespace DevExpress.Skins
{
    public enum SkinProductId
    {
        PrintingSystem
    }

    public class SkinColor
    {
        public Color BackColor { get; set; } = Color.Empty;
    }

    public class SkinElement
    {
        public SkinColor Color { get; } = new SkinColor();
    }

    public static class SkinManager
    {
        /// <summary>
        /// The named element of the product's skin in that look and feel; created on first request, so changes to it last.
        /// </summary>
        public static SkinElement GetSkinElement(SkinProductId productId, DevExpress.LookAndFeel.UserLookAndFeel lookAndFeel, string elementName)
        {
            var elements = lookAndFeel.ActiveLookAndFeel.Elements;
            if (!elements.TryGetValue((productId, elementName), out var element))
            {
                element = new SkinElement();
                elements[(productId, elementName)] = element;
            }

            return element;
        }
    }
}
