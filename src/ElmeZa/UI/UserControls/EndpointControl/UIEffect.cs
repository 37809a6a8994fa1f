/*
 * Runs a looping horizontal scroll of a Label inside its parent Canvas by animating Canvas.Left.
 * The running Storyboard is kept on the label in a private attached property so that a later call
 * can remove it. Each call first removes any earlier marquee, then either clears the animation or
 * starts a new one sized from the label and canvas widths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ElmeZa.UI.UserControls.EndpointControl
{

    public static class UIEffect
    {
        /// <summary>
        /// Private attached property that holds null while no marquee is running on a label.
        /// </summary>
        static readonly DependencyProperty MarqueeStoryboardProperty =
            DependencyProperty.RegisterAttached("MarqueeStoryboard", typeof(Storyboard), typeof(UIEffect), new PropertyMetadata(null));

        static Storyboard GetMarqueeStoryboard(DependencyObject obj)
        {
            return (Storyboard)obj.GetValue(MarqueeStoryboardProperty);
        }

        static void SetMarqueeStoryboard(DependencyObject obj, Storyboard value)
        {
            obj.SetValue(MarqueeStoryboardProperty, value);
        }

        public static void MarqueeAnimation(bool isEnable, Label label)
        {
            if (label == null)
                return;

            // Stop/remove any existing storyboard first
            var existing = GetMarqueeStoryboard(label);
            if (existing != null)
            {
                // try to stop in a safe way
                try { existing.Remove(label); } catch { }
                SetMarqueeStoryboard(label, null);
            }

            // Disabling clears any Canvas.Left animation, so the label shows its own Left value
            // again.
            if (!isEnable)
            {
                label.BeginAnimation(Canvas.LeftProperty, null);
                return;
            }

            // Only a label placed directly in a Canvas can scroll; in any other parent it gets no
            // animation.
            var canvas = label.Parent as Canvas;
            if (canvas == null)
                return;

            // Make sure sizes are measured
            if (double.IsNaN(label.ActualWidth) || label.ActualWidth <= 0)
                label.UpdateLayout();

            double labelWidth = Math.Max(1, label.ActualWidth);
            double canvasWidth = double.IsNaN(canvas.Width) || canvas.Width <= 0 ? canvas.ActualWidth : canvas.Width;
            if (canvasWidth <= 0)
            {
                canvas.UpdateLayout();
                canvasWidth = Math.Max(1, canvas.ActualWidth);
            }

            // distance to move
            double distance = canvasWidth - labelWidth;

            // The distance is negative when the label is wider than the canvas, so the label
            // slides left. A canvas of 200 and a label of 450 give -250 and 2.5 s of travel: the
            // label reaches -250 at 3.5 s, holds until 4.5 s, then the cycle repeats forever.
            var animation = new DoubleAnimationUsingKeyFrames
            {
                RepeatBehavior = RepeatBehavior.Forever,
                FillBehavior = FillBehavior.Stop,
            };

            // discrete start hold (1s)
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));

            // linear travel; duration proportional to distance magnitude but at least 1s
            double travelSeconds = Math.Max(1, Math.Abs(distance) / 100.0);
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(distance, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1 + travelSeconds))));

            // pause at end (1s)
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(distance, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1 + travelSeconds + 1))));

            Storyboard.SetTarget(animation, label);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));

            var storyboard = new Storyboard();
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Children.Add(animation);

            // ensure no local value is blocking animation
            label.BeginAnimation(Canvas.LeftProperty, null);
            // Beginning with isControllable set to true is what lets a later call take this
            // storyboard off the label through Remove(label).
            storyboard.Begin(label, true);
            SetMarqueeStoryboard(label, storyboard);
        }
    }
}
