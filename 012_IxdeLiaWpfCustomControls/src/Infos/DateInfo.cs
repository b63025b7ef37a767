/*
 * Control with one nullable DateTime dependency property, null by default, for its template to
 * bind to; it has no other logic and does not override the default style key.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxdeLia.Wpf.CustomControls.Infos
{
    public class DateInfo : Control
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(nameof(DateTime),
            typeof(DateTime?), typeof(DateInfo), new PropertyMetadata(null));

        public DateTime? DateTime
        {
            get => (DateTime?)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }
    }
}
