using System;
using System.Reflection;
using System.Net;

namespace EltaTo
{
    /// <summary>
    /// The copyright line shown at the foot of the web pages of the AMS programs.
    /// </summary>
    public static class Copyright
    {
        public static string Text()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length > 0 && !String.IsNullOrEmpty(((AssemblyCopyrightAttribute)attributes[0]).Copyright))
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            return "Copyright \u00a9 " + DateTime.Now.Year + " Alvotor";
        }

        public static string Html()
        {
            return WebUtility.HtmlEncode(Text());
        }
    }
}
