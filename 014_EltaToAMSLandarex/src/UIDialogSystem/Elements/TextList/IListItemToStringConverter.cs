/*
 * Contract for turning an arbitrary list item object into text.
 */
using System;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public interface IListItemToStringConverter
    {
        string Convert(object obj);
    }   
}
