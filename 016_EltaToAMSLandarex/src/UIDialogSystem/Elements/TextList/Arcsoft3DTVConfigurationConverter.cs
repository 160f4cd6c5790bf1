/*
 * Casts a list item to ArcsoftTMT3DTVConfiguration and returns the helper's pretty string as its
 * display text.
 */
using System;
using Alvotor.AppCtrl.ArcsoftTMT.Settings;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class Arcsoft3DTVConfigurationConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            if (obj == null) { return "Unknown"; }

            try
            {
                return ArcsoftTMT3DTVConfigurationHelper.ToPrettyString((ArcsoftTMT3DTVConfiguration)obj);
            }
            catch
            {
                // A null item, a cast that fails or any exception from the helper all show
                // "Unknown".
                return "Unknown";
            }
        }
    }
}
