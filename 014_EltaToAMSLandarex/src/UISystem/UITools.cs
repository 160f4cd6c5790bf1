using System.Windows;

using FontFamily = System.Windows.Media.FontFamily;
using FontWeights = System.Windows.FontWeights;
using TextAlignment = System.Windows.TextAlignment;
using TextDecorationCollection = System.Windows.TextDecorationCollection;
using System.Resources;

namespace EltaTo.AMS.Landarex.UISystem
{
    public static class UITools
    {
        /// <summary>
        /// Calculate a font size that would best fit the height of the element.
        /// </summary>
        /// <param name="componentHeight">Height of the element, any value above 99999 will be considered equal to 99999</param>
        /// <param name="lineCount">Number of lines in the string. Any value below 1 will be considered equal to 1, any value above 999 will be considered equal to 999</param>
        /// <returns></returns>
        public static double CalculateFontSize(double componentHeight, int lineCount = 1)
        {
            //Normalize input
            if (lineCount < 1) { lineCount = 1; }
            if (lineCount > 999) { lineCount = 999; }
            if (componentHeight < 0) { componentHeight = 0; }
            if (componentHeight > 99999) { componentHeight = 99999; }

            // Allows about 70% of each line's height for glyphs. For example, height 60 with 2
            // lines gives 60 * 0.7 / 2 = 21.
            double fontSize = (componentHeight * 0.7) / lineCount;

            // The result is clamped to 1..10000, so even a zero height yields a usable size.
            if (fontSize < 1)
            {
                return 1;
            }
            if (fontSize > 10000)
            {
                return 10000;
            }
            return fontSize;
        }
    }
}
