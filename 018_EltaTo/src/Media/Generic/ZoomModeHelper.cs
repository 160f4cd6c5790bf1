/*
 * Converts ZoomMode values to and from text and integers, returning ZoomMode.None for anything
 * unrecognized, and prints a sample of each conversion.
 */
using System;


using Alvotor.Utilities;
using Alvotor.Utilities.Extensions;

namespace EltaTo.Media.Generic
{
    public static class ZoomModeHelper
    {
        public static ZoomMode Parse(String zoomMode)
        {
            return EnumExtensions.TryParse<ZoomMode>(zoomMode, ZoomMode.None, true);
        }

        public static ZoomMode Parse(int zoomMode)
        {
            // An integer with no defined member becomes None rather than an unnamed cast value.
            if (Enum.IsDefined(typeof(ZoomMode), zoomMode))
                return (ZoomMode)zoomMode;

            return ZoomMode.None;
        }

        public static int ToInteger(ZoomMode mediumKind)
        {
            return (int)mediumKind;
        }

        public static String ToString(ZoomMode mediumKind)
        {
            // Enum.GetName returns null for a value that has no named member.
            return Enum.GetName(typeof(ZoomMode), mediumKind);
        }

        /// <summary>
        /// Prints the integer value and name of the modes parsed from "Zoom" and from 2.
        /// </summary>
        public static void Test()
        {
            ZoomMode mode = ZoomModeHelper.Parse("Zoom");
            Console.WriteLine(ZoomModeHelper.ToInteger(mode));
            Console.WriteLine(ZoomModeHelper.ToString(mode));
            Console.WriteLine("");

            ZoomMode mode2 = ZoomModeHelper.Parse(2);
            Console.WriteLine(ZoomModeHelper.ToInteger(mode2));
            Console.WriteLine(ZoomModeHelper.ToString(mode2));
            Console.WriteLine("");
        }
    }
}
