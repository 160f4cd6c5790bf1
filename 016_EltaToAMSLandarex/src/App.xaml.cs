/*
 * Parses switch-style command-line arguments at startup into the static CmdLineArgs dictionary,
 * which other code can read for the rest of the process. Each argument starting with "/" or "-"
 * yields one entry. The entry holds an upper-cased name and either the text after a ":" or "="
 * separator or "True" when there is no separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ServiceModel;
using Microsoft.Win32;
using Alvotor.Utilities.Extensions;
using System.ServiceProcess;

namespace EltaTo.AMS.Landarex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static Dictionary<string,string> CmdLineArgs = new Dictionary<string,string>();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Handle command line arguments.

            if (e == null)
                return;
            
            if (e.Args == null)
                return;
            
            // Arguments without a leading "/" or "-" are skipped and leave no entry.
            foreach (var arg in e.Args)
            {
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    string cmd = arg.SafeSubstring(1, arg.Length, "").ToUpper();
                    string value = "True";

                    int idx = arg.IndexOf(':');
                    int idx_eq = arg.IndexOf('=');

                    int pos = -1;

                    if (idx < 0 && idx_eq > 0)
                        pos = idx_eq;

                    if (idx > 0 && idx_eq < 0)
                        pos = idx;

                    // With both separators present, the earlier one splits name from value: for
                    // "-a=b:c", idx is 4 and idx_eq is 2, so pos is 2 and the split falls at "=".
                    if (idx > 0 && idx_eq > 0)
                        pos = Math.Min(idx, idx_eq);

                    if (pos > 0)
                    {
                        cmd = arg.SafeSubstring(1, pos - 1, "").ToUpper();
                        value = arg.SafeSubstring(pos + 1, "");
                    }

                    // A repeated key keeps its last value. Since keys are upper-cased,
                    // "/x" and "-X" count as the same switch.
                    App.CmdLineArgs[cmd] = value;
                }
            }
        }
    }
}
