/*
 * Shows a Participant's Display text as its list label.
 */
using System;
using EltaTo.Media.Generic;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class ParticipantConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            // The as-cast yields null for null or other types, which then get an empty string.
            Participant item = obj as Participant;
            if (item != null)
            {
                return item.Display;
            }
            return "";
        }
    }
}
