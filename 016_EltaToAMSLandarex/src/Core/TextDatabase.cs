using System.Collections.Generic;

namespace EltaTo.AMS.Landarex.Core
{
    /// <summary>
    /// Display texts by their text ID; an unknown ID is shown as itself.
    /// </summary>
    public static class TextDatabase
    {
        private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>
        {
            { "VIDEO_Label_ProgramDetail", "Program Detail" },
        };

        public static string GetString(string id)
        {
            string text;
            if (id != null && _texts.TryGetValue(id, out text)) return text;
            return id ?? "";
        }
    }
}
