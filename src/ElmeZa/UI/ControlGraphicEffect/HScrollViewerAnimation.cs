/*
 * Gives a horizontal ScrollViewer eased mouse-wheel scrolling. Each wheel step computes a clamped
 * target offset and animates an attached HorizontalOffset property, whose change callback scrolls
 * the viewer, since ScrollViewer's own offset is read-only. _lastLocation holds the latest target
 * so rapid steps build on each other, and it is resynced when the mouse moves over the scroll bar
 * or ScrollToHome is called. ScrollViewerAnimation and ScrollViewerBehavior are the vertical twins,
 * for vertical lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ElmeZa.UI.ControlGraphicEffect
{
    // Ref: https://stackoverflow.com/questions/39942368/how-to-add-horizontal-scrollviewer-and-mouse-wheel-scroll-animation-wpf
    // Ref: https://stackoverflow.com/questions/8284423/wpf-how-to-smooth-scroll-a-scrollviewer-programmatically
    public class HScrollViewerAnimation : ScrollViewer
    {
        /// <summary>
        /// Holds the target offset of the last wheel step. Later steps are computed from it rather
        /// than from the offset mid-animation.
        /// </summary>
        private double _lastLocation;
        private DispatcherTimer _scrollTemplateTimer;
        public HScrollViewerAnimation()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            // The template part is not available at construction, so a 100 ms timer polls until
            // the horizontal scroll bar exists and then stops itself.
            _scrollTemplateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            _scrollTemplateTimer.Tick += OnScrollTemplateLoaded;
            _scrollTemplateTimer.Start();
        }

        private void OnScrollTemplateLoaded(object sender, EventArgs e)
        {
            var horizontalScrollBar = Template.FindName("PART_HorizontalScrollBar", this) as ScrollBar;
            if (horizontalScrollBar != null)
            {
                // Moving over or dragging the bar resets _lastLocation to the actual offset, so
                // the next wheel step starts from where the user left it.
                horizontalScrollBar.MouseMove += horiScrollBarMouseMove;
                _scrollTemplateTimer.Stop();
                _scrollTemplateTimer = null; // Release timer
            }
        }

        private void horiScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            _lastLocation = HorizontalOffset;
        }
        public new void ScrollToHome()
        {
            // Removing the animation first keeps it from pulling the offset back after the jump to
            // the start.
            BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, null);
            _lastLocation = 0;
            base.ScrollToHome();
        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double mouseWheelChange = e.Delta;
            // Example: a target of 300 and a Delta of +120 (one notch forward) give 180, while
            // -120 gives 420, clamped to ScrollableWidth if that is smaller.
            double newVal = _lastLocation - (mouseWheelChange * 1.0);

            //中斷動畫
            ScrollToHorizontalOffset(_lastLocation);

            // The target is kept between 0 and ScrollableWidth.
            if (newVal < 0) newVal = 0;
            if (newVal > ScrollableWidth) newVal = ScrollableWidth;

            AnimateScroll(newVal);

            _lastLocation = newVal;
            // The base handler is never called, and marking the event handled keeps parent
            // elements from scrolling too.
            e.Handled = true;
        }

        private void AnimateScroll(double toValue)
        {
            BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, null);
            // The old animation is cleared, then a 400 ms ease-out runs from the current offset to
            // the target.
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                //Ease Out Effect
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                
                From = HorizontalOffset,
                To = toValue,
                Duration = TimeSpan.FromMilliseconds(400)
            };
            BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, doubleAnimation);
        }
    }
    public static class HScrollViewerBehavior
    {
        public static readonly DependencyProperty HorizontalOffsetProperty =
          DependencyProperty.RegisterAttached(
            "HorizontalOffset",
            typeof(double),
            typeof(HScrollViewerBehavior),
            new UIPropertyMetadata(0.0, OnHorizontalOffsetChanged));
        public static void SetHorizontalOffset(FrameworkElement target, double value)
        {
            target.SetValue(HorizontalOffsetProperty, value);
        }
        public static double GetHorizontalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(HorizontalOffsetProperty);
        }
        /// <summary>
        /// Forwards each animated or set value to the ScrollViewer. On other elements the value is
        /// stored but has no effect.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as ScrollViewer)?.ScrollToHorizontalOffset((double)e.NewValue);
        }
    }
    /// <summary>
    /// Same pattern as HScrollViewerAnimation, applied to the vertical offset.
    /// </summary>
    public class ScrollViewerAnimation : ScrollViewer
    {
        /// <summary>
        /// Holds the target offset of the last wheel step. Later steps are computed from it rather
        /// than from the offset mid-animation.
        /// </summary>
        private double _lastLocation;
        private DispatcherTimer _scrollTemplateTimer;
        public ScrollViewerAnimation()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            // The template part is not available at construction, so a 100 ms timer polls until
            // the vertical scroll bar exists and then stops itself.
            _scrollTemplateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            _scrollTemplateTimer.Tick += OnScrollTemplateLoaded;
            _scrollTemplateTimer.Start();
        }

        private void OnScrollTemplateLoaded(object sender, EventArgs e)
        {
            var verticalScrollBar = Template.FindName("PART_VerticalScrollBar", this) as ScrollBar;
            if (verticalScrollBar != null)
            {
                // Moving over or dragging the bar resets _lastLocation to the actual offset, so
                // the next wheel step starts from where the user left it.
                verticalScrollBar.MouseMove += vertScrollBarMouseMove;
                _scrollTemplateTimer.Stop();
                _scrollTemplateTimer = null; // Release timer
            }
        }

        private void vertScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            _lastLocation = VerticalOffset;
        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double mouseWheelChange = e.Delta;
            // Example: a target of 300 and a Delta of +120 (one notch up) give 180, while -120
            // gives 420, clamped to ScrollableHeight if that is smaller.
            double newVal = _lastLocation - (mouseWheelChange * 1.0);

            //中斷動畫
            ScrollToVerticalOffset(_lastLocation);

            // The target is kept between 0 and ScrollableHeight.
            if (newVal < 0) newVal = 0;
            if (newVal > ScrollableHeight) newVal = ScrollableHeight;

            AnimateScroll(newVal);

            _lastLocation = newVal;
            // The base handler is never called, and marking the event handled keeps parent
            // elements from scrolling too.
            e.Handled = true;
        }

        private void AnimateScroll(double toValue)
        {
            BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, null);
            // The old animation is cleared, then a 400 ms ease-out runs from the current offset to
            // the target.
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                //Ease Out Effect
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },

                From = VerticalOffset,
                To = toValue,
                Duration = TimeSpan.FromMilliseconds(400)
            };
            BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, doubleAnimation);
        }
    }
    /// <summary>
    /// Same pattern as HScrollViewerBehavior, applied to the vertical offset.
    /// </summary>
    public static class ScrollViewerBehavior
    {
        public static readonly DependencyProperty VerticalOffsetProperty =
          DependencyProperty.RegisterAttached(
            "VerticalOffset",
            typeof(double),
            typeof(ScrollViewerBehavior),
            new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));
        public static void SetVerticalOffset(FrameworkElement target, double value)
        {
            target.SetValue(VerticalOffsetProperty, value);
        }
        public static double GetVerticalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(VerticalOffsetProperty);
        }
        private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as ScrollViewer)?.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
