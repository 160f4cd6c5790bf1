/*
 * Labels a resume entry as the player's nice name then its software serial number in parentheses,
 * so "P" and 42 give "P (42)"; other items give "".
 */
using System;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class VBookmarkResumeConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            VBookmarkResume item = obj as VBookmarkResume;
            if (item != null)
            {
                return item.PlayerNiceName + " (" + item.PlayerSwSerialNo + ")";
            }
            return "";
        }
    }
}
