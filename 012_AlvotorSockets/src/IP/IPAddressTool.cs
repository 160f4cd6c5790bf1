using System;
using System.Net;

namespace Alvotor.Sockets.IP
{
    /// <summary>
    /// Checks IPv4 addresses in dotted-quad form, complete or while being typed.
    /// </summary>
    public static class IPAddressTool
    {
        /// <summary>
        /// True for a complete dotted quad such as "192.168.1.2" (four groups of 0-255).
        /// </summary>
        public static bool IsValid(string text)
        {
            IPAddress address;
            return IsValid(text, out address);
        }

        public static bool IsValid(string text, out IPAddress address)
        {
            address = null;
            if (text == null) return false;
            string[] groups = text.Split('.');
            if (groups.Length != 4) return false;
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                int value;
                if (!ParseGroup(groups[i], out value)) return false;
                bytes[i] = (byte)value;
            }
            address = new IPAddress(bytes);
            return true;
        }

        /// <summary>
        /// True when the text is the start of a dotted quad: at most four groups, each empty only
        /// if it is the last one, none above 255; e.g. "", "192.", "10.0.0" but not "1..2" or "256".
        /// </summary>
        public static bool CouldBecomeValid(string text)
        {
            if (text == null) return false;
            string[] groups = text.Split('.');
            if (groups.Length > 4) return false;
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i].Length == 0)
                {
                    if (i == groups.Length - 1) continue;
                    return false;
                }
                int value;
                if (!ParseGroup(groups[i], out value)) return false;
            }
            return true;
        }

        private static bool ParseGroup(string group, out int value)
        {
            value = 0;
            if (group.Length == 0 || group.Length > 3) return false;
            foreach (char c in group)
                if (c < '0' || c > '9') return false;
            value = int.Parse(group);
            return value <= 255;
        }
    }
}
