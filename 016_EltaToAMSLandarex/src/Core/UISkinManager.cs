/*
 * Applies skin artwork to dialog elements: background images on grids and borders, and per-state
 * image URIs on dialog buttons, all looked up through UISkinTool. A null target, or a blank button
 * name, returns without changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.PelvaVia.Resources;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;

namespace EltaTo.AMS.Landarex.Core
{
    public class UISkinManager
    {
        public void ApplyBackground(Grid grid, UISkinStyle style)
        {
            if (grid == null) return;

            // Apply from No Skin -> Skin, not the other way around
            BitmapImage background = UISkinTool.GetBackgroundImage(style);
            // With no background for the style, the existing background stays, so skinning only
            // adds artwork and never clears it.
            if (background != null)
            {
                ImageBrush imageBrush = new ImageBrush();
                Image i = new Image();
                i.Source = background;
                imageBrush.ImageSource = i.Source;
                grid.Background = imageBrush;
            }
        }
        public void ApplyBackground(Border border, UISkinStyle style)
        {
            if (border == null) return;

            // Apply from No Skin -> Skin, not the other way around
            BitmapImage background = UISkinTool.GetBackgroundImage(style);
            if (background != null)
            {
                ImageBrush imageBrush = new ImageBrush();
                Image i = new Image();
                i.Source = background;
                imageBrush.ImageSource = i.Source;
                border.Background = imageBrush;
                // A border that gets a skin background also gets a dark gray edge; one without
                // keeps its current border brush.
                border.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
        }

        public void ApplyButton(UIDEButton button, string name, UISkinStyle style)
        {
            if (button == null) return;
            if (String.IsNullOrWhiteSpace(name)) return;

            // Each button state gets its own URI, and the Selected state supplies the focused
            // image.
            button.EnabledUri = UISkinTool.GetButtonUri(name, ButtonState.Enabled);
            button.DisabledUri = UISkinTool.GetButtonUri(name, ButtonState.Disabled);
            button.FocusedUri = UISkinTool.GetButtonUri(name, ButtonState.Selected);

            // Only the unlabeled three-state style switches to image buttons. Other styles keep the button's current
            // mode.
            if (style == UISkinStyle.DialogButton_Unlabeled_ThreeState)
            {
                button.Mode = UIDEButton.ButtonMode.Image;
            }
        }
    }
}
