/*
 * Builds 100-millisecond storyboards that scale a focusable element's Border on both axes
 * together, around its center: up from 1 to a zoom factor, or back down to 1. Each call replaces
 * the Border's RenderTransform with a new ScaleTransform set to the starting scale. The animations
 * then target that transform through the RenderTransform.ScaleX and ScaleY paths. The storyboards
 * are returned unstarted, so the caller must begin them.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UISystem;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements
{
    public static class UIDEFocusable
    {
        /// <summary>
        /// Returns null for a null focusable. For example, a zoomFactor of 1.2 animates both scales
        /// from 1.0 to 1.2. Any earlier transform on the Border, including one mid-zoom, is
        /// discarded and restarts at 1.0.
        /// </summary>
        public static Storyboard ZoomButtonIn(IUIDEFocusable focusable, double zoomFactor)
        {
            if (focusable == null)
                return null;

            Storyboard storyBoard = new Storyboard();

            ScaleTransform theScale = new ScaleTransform(1.0, 1.0);
            focusable.Border.RenderTransformOrigin = new Point(0.5, 0.5);
            focusable.Border.RenderTransform = theScale;

            DoubleAnimation zoomXIn = new DoubleAnimation();
            zoomXIn.Duration = TimeSpan.FromMilliseconds(100);
            zoomXIn.From = 1.0f;
            zoomXIn.To = zoomFactor;
            storyBoard.Children.Add(zoomXIn);

            DoubleAnimation zoomYIn = new DoubleAnimation();
            zoomYIn.Duration = TimeSpan.FromMilliseconds(100);
            zoomYIn.From = 1.0f;
            zoomYIn.To = zoomFactor;
            storyBoard.Children.Add(zoomYIn);

            // These paths resolve only because RenderTransform was just set to a ScaleTransform.
            Storyboard.SetTargetProperty(zoomXIn, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(zoomXIn, focusable.Border);

            Storyboard.SetTargetProperty(zoomYIn, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(zoomYIn, focusable.Border);

            return storyBoard;
        }

        public static Storyboard ZoomButtonOut(IUIDEFocusable focusable, double zoomFactor)
        {
            if (focusable == null)
                return null;

            Storyboard storyBoard = new Storyboard();

            // The new transform starts at zoomFactor, where ZoomButtonIn ends with the same
            // factor, so zooming out begins without a jump.
            ScaleTransform theScale = new ScaleTransform(zoomFactor, zoomFactor);
            focusable.Border.RenderTransformOrigin = new Point(0.5, 0.5);
            focusable.Border.RenderTransform = theScale;

            DoubleAnimation zoomXOut = new DoubleAnimation();
            zoomXOut.Duration = TimeSpan.FromMilliseconds(100);
            zoomXOut.From = zoomFactor;
            zoomXOut.To = 1.0f;
            storyBoard.Children.Add(zoomXOut);

            DoubleAnimation zoomYOut = new DoubleAnimation();
            zoomYOut.Duration = TimeSpan.FromMilliseconds(100);
            zoomYOut.From = zoomFactor;
            zoomYOut.To = 1.0f;
            storyBoard.Children.Add(zoomYOut);

            Storyboard.SetTargetProperty(zoomXOut, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(zoomXOut, focusable.Border);

            Storyboard.SetTargetProperty(zoomYOut, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(zoomYOut, focusable.Border);

            return storyBoard;
        }
    }
}
