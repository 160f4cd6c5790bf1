/*
 * Converts MediaAction values between text, integers and names. Anything that cannot be matched
 * becomes Unknown.
 */
#region Using Directives

using System;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    public static class MediaActionHelper
    {
        #region Public Methods

        public static MediaAction Parse(string mediaAction)
        {
            return mediaAction.TryParse(MediaAction.Unknown, true);
        }

        /// <summary>
        /// Integers that are not defined members of MediaAction return Unknown instead of an
        /// unnamed cast value.
        /// </summary>
        public static MediaAction Parse(int mediaAction)
        {
            if (Enum.IsDefined(typeof(MediaAction), mediaAction))
            {
                return (MediaAction)mediaAction;
            }

            return MediaAction.Unknown;
        }

        public static int ToInteger(MediaAction mediaAction)
        {
            return (int)mediaAction;
        }

        public static string ToString(MediaAction mediaAction)
        {
            return Enum.GetName(typeof(MediaAction), mediaAction);
        }

        #endregion
    }
}
