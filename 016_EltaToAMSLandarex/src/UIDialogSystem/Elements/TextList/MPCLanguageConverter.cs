/*
 * Casts a list item to MPCLanguage and returns the helper's pretty string as its display text.
 */
using System;
using Alvotor.AppCtrl.MediaPlayerClassic;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class MPCLanguageConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            if (obj == null) { return "Unknown"; }

            try
            {
                return MPCLanguageHelper.ToPrettyString((MPCLanguage)obj);
            }
            catch
            {
                // A cast that fails or a helper exception gives "Unknown", as null does.
                return "Unknown";
            }
        }
    }
}
