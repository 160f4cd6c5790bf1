/*
 * Gives a bookmark's list text: typed bookmarks show their Location, while Unknown-typed ones are
 * placeholder entries chosen by Position.
 */
using System;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class VBookmarkConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            VBookmark item = obj as VBookmark;
            if (item != null)
            {
                // Position 0 is the create-start entry and -1 the add-new entry; any other Unknown
                // position falls through to an empty string, as null and non-VBookmark items do.
                if (item.Type == VBookmarkType.Unknown)
                {
                    if (item.Position == 0)
                    {
                        return "Create \"start\" bookmark";
                    }
                    else if (item.Position == -1)
                    {
                        return "Add \"new\" bookmark";
                    }
                }
                else
                {
                    return item.Location.ToString();
                }
            }
            return "";
        }
    }
}
