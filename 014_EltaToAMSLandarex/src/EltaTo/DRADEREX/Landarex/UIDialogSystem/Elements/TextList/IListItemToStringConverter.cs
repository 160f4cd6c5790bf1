using System;

namespace EltaTo.DRADEREX.Landarex.UIDialogSystem.Elements.TextList
{
    public interface IListItemToStringConverter
    {
        /// <summary>
        /// Turns one list item into the text the list displays.
        /// </summary>
        string Convert(object obj);
    }   
}
