/*
 * Casts a list item to ArcsoftTMTAudioMode and returns the helper's pretty string as its display
 * text.
 */
using System;
using Alvotor.AppCtrl.ArcsoftTMT;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class ArcsoftAudioModeConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            if (obj == null) { return "Unknown"; }

            // Like null, any exception from the cast or the helper ends in "Unknown".
            try
            {
                return ArcsoftTMTAudioModeHelper.ToPrettyString((ArcsoftTMTAudioMode)obj);
            }
            catch
            {
                return "Unknown";
            }
        }
    }
}
