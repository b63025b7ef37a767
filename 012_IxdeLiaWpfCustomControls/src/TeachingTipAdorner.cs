/*
 * Shows a tip control under an element as an adorner and removes it on the next mouse press
 * anywhere in the element's window. Two attached properties drive it: Content holds the control to
 * show, and TeachingTipEnabled, true by default, switches the tip on or off. While enabled, the
 * element's Loaded event adds the adorner to its adorner layer, and a presence check keeps it to
 * one per element. The adorner hosts the content in a ContentPresenter placed just below the
 * element and aligned to its right edge.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using IxdeLia.Wpf.Common.Helpers;

namespace IxdeLia.Wpf.CustomControls
{
    public class TeachingTipAdorner : Adorner
    {
        /// <summary>
        /// Kept so the mouse handler can later be detached from the same window it was attached to.
        /// </summary>
        Window parentWindow;
        private ContentPresenter contentPresenter;

        public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterAttached("Content",
            typeof(Control), typeof(TeachingTipAdorner), new PropertyMetadata(null, OnContentChanged));

        public static Control GetContent(DependencyObject obj)
        {
            return (Control)obj.GetValue(ContentProperty);
        }

        public static void SetContent(DependencyObject obj, Control value)
        {
            obj.SetValue(ContentProperty, value);
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                var adornedElement = d as FrameworkElement;

                // Targets that are not a FrameworkElement raise this exception inside
                // ExceptionWrapper.Wrap.
                if (adornedElement == null)
                {
                    throw new InvalidOperationException($"Adorners can be applied only to {typeof(FrameworkElement)}");
                }

                // The enabled callback does not run while TeachingTipEnabled keeps its default
                // true, so in that case setting Content is what hooks Loaded; the tip then appears
                // once the element loads.
                if (GetTeachingTipEnabled(adornedElement) && !TeachingTipAdornerPresent(adornedElement))
                {
                    adornedElement.Loaded += OnAdornedElementLoaded;
                }
            }, nameof(OnContentChanged));
        }

        public static readonly DependencyProperty TeachingTipEnabledProperty =
            DependencyProperty.RegisterAttached("TeachingTipEnabled", typeof(bool), typeof(TeachingTipAdorner),
                new PropertyMetadata(true, OnTeachingTipEnabledChanged));

        public static bool GetTeachingTipEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(TeachingTipEnabledProperty);
        }

        public static void SetTeachingTipEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(TeachingTipEnabledProperty, value);
        }

        static void OnTeachingTipEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                var adornedElement = d as FrameworkElement;

                if (adornedElement == null)
                {
                    throw new InvalidOperationException($"Adorners can be applied only to {typeof(FrameworkElement)}");
                }

                var newValue = (bool)e.NewValue;

                // Turning the tip on shows it at once if an adorner layer exists, and again on
                // later loads; turning it off stops that and removes any tip currently shown.
                if (newValue)
                {
                    adornedElement.Loaded += OnAdornedElementLoaded;
                    ShowTeachingTip(adornedElement);
                }
                else
                {
                    adornedElement.Loaded -= OnAdornedElementLoaded;
                    RemoveTeachingTip(adornedElement);
                }
            }, nameof(OnTeachingTipEnabledChanged));
        }

        private static void ShowTeachingTip(FrameworkElement adornedElement)
        {
            var layer = AdornerLayer.GetAdornerLayer(adornedElement);

            // Without an adorner layer nothing is shown now, and an existing tip is never
            // duplicated.
            if (layer == null || TeachingTipAdornerPresent(adornedElement))
            {
                return;
            }

            var adorner = new TeachingTipAdorner(adornedElement);

            layer.Add(adorner);
        }

        private static void RemoveTeachingTip(FrameworkElement adornedElement)
        {
            var adorner = GetTeachingTipAdorner(adornedElement);

            adorner?.Remove();
        }

        private static TeachingTipAdorner GetTeachingTipAdorner(FrameworkElement adornedElement)
        {
            var layer = AdornerLayer.GetAdornerLayer(adornedElement);

            var adorners = layer?.GetAdorners(adornedElement);

            // Returns the first TeachingTipAdorner on the element, or null when there is no layer
            // or no such adorner.
            return adorners?.OfType<TeachingTipAdorner>().FirstOrDefault();
        }

        private static void OnAdornedElementLoaded(object sender, RoutedEventArgs e)
        {
            ExceptionWrapper.Wrap(()=> 
            ShowTeachingTip(sender as FrameworkElement),
            nameof(OnAdornedElementLoaded));
        }

        private static bool TeachingTipAdornerPresent(FrameworkElement adornedElement)
        {
            return GetTeachingTipAdorner(adornedElement) != null;
        }


        // Be sure to call the base class constructor.
        public TeachingTipAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            contentPresenter = new ContentPresenter();

            // The content is read once here; later changes to Content do not update a tip that is
            // already shown.
            contentPresenter.Content = GetContent(adornedElement);

            // Registering the presenter as a child, together with the VisualChildrenCount and
            // GetVisualChild overrides, lets it be measured, arranged and drawn.
            this.AddVisualChild(contentPresenter);
            this.AddLogicalChild(contentPresenter);

            SubscribeToMouseDown();
        }
        
        void SubscribeToMouseDown()
        {
            parentWindow = Window.GetWindow(this.AdornedElement);

            // Outside a window there is no dismiss on click and no Unloaded handler.
            if (parentWindow != null)
            {
                parentWindow.PreviewMouseDown += OnPreviewMouseDown;
                Unloaded += OnUnloaded;
            }
        }
        void OnUnloaded(object o, EventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                parentWindow.PreviewMouseDown -= OnPreviewMouseDown;
            }, nameof(OnUnloaded));
        }

        void OnPreviewMouseDown(object o, EventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                // Any press in the window, including one on the tip itself, removes the tip; the
                // Loaded handler may add it again on a later load.
                Remove();
            }, nameof(OnPreviewMouseDown));
        }

        void Remove()
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (adornerLayer == null)
            {
                return;
            }
            adornerLayer.Remove(this);
        }


        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return contentPresenter;

            throw new ArgumentOutOfRangeException(nameof(index));
        }

        // Override the MeasureOverride method.
        protected override Size MeasureOverride(Size constraint)
        {
            // Call Measure on the ContentPresenter to ensure it gets measured too.
            contentPresenter.Measure(constraint);

            // The adorner asks for exactly the space the content wants.
            return contentPresenter.DesiredSize;
        }

        // Override the ArrangeOverride method.
        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = AdornedElement.RenderSize.Width;
            double contentWidth = contentPresenter.DesiredSize.Width;
            // Example: an element of 200×40 with content 120 wide gives x = 80 and y = 40, so the
            // tip's right edge lines up with the element's and its top sits at the element's
            // bottom; content wider than the element gives a negative x and extends to the left.
            double x = width - contentWidth;

            double y = AdornedElement.RenderSize.Height;
            // Position the ContentPresenter and call Arrange so that the Adorner is redrawn.
            contentPresenter.Arrange(new Rect(new Point(x, y), finalSize));

            return finalSize;
        }
    }
}
