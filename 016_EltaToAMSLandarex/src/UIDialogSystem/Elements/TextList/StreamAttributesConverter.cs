/*
 * Builds a stream's list label from its Id, then its Description and its Language display name;
 * null or non-StreamAttributes items show "Unknown".
 */
using System;
using System.Linq;
using System.Text;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class StreamAttributesConverter : IListItemToStringConverter
    {
        public string Convert(object obj)
        {
            StreamAttributes attributes = obj as StreamAttributes;
            if (attributes == null) { return "Unknown"; }

            StringBuilder str = new StringBuilder();
            str.Append(attributes.Id);
            // The separator appears only if something follows the Id, so an empty Description with
            // no Language gives just the Id.
            if (!string.IsNullOrEmpty(attributes.Description) || attributes.Language != null)
            {
                str.Append(": ");
            }
            if (attributes.Description != null)
            {
                str.Append(attributes.Description);
            }
            if (attributes.Language != null)
            {
                // Brackets wrap the language only after a non-empty description: Id 2, description
                // "AC3", language "English" gives "2: AC3 [English]", and with no description "2:
                // English".
                if (!string.IsNullOrEmpty(attributes.Description))
                {
                    str.Append(" [");
                }
                str.Append(attributes.Language.DisplayName);
                if (!string.IsNullOrEmpty(attributes.Description))
                {
                    str.Append("]");
                }
            }
            return str.ToString();
        }
    }
}
