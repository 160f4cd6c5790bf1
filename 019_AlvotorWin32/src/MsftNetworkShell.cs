using System;
using System.Diagnostics;
using System.Net;

namespace Alvotor.Win32
{
    /// <summary>
    /// Sets a network interface's IPv4 configuration through the Windows network shell (netsh).
    /// Needs administrator rights.
    /// </summary>
    public static class MsftNetworkShell
    {
        /// <summary>
        /// Address and DNS servers from DHCP.
        /// </summary>
        public static void AssignDHCP(string interfaceName)
        {
            Run("interface ip set address name=\"" + interfaceName + "\" source=dhcp");
            Run("interface ip set dns name=\"" + interfaceName + "\" source=dhcp");
        }

        /// <summary>
        /// Fixed address, mask and gateway; dns1/dns2 may be null.
        /// </summary>
        public static void AssignStatic(string interfaceName, IPAddress address, IPAddress mask, IPAddress gateway, IPAddress dns1, IPAddress dns2)
        {
            if (address == null) throw new ArgumentNullException("address");
            if (mask == null) throw new ArgumentNullException("mask");

            Run("interface ip set address name=\"" + interfaceName + "\" source=static addr=" + address + " mask=" + mask
                + (gateway != null ? " gateway=" + gateway + " gwmetric=1" : " gateway=none"));
            if (dns1 == null)
            {
                Run("interface ip set dns name=\"" + interfaceName + "\" source=static addr=none");
                return;
            }
            Run("interface ip set dns name=\"" + interfaceName + "\" source=static addr=" + dns1 + " register=primary");
            if (dns2 != null)
                Run("interface ip add dns name=\"" + interfaceName + "\" addr=" + dns2 + " index=2");
        }

        private static void Run(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("netsh", arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            using (Process netsh = Process.Start(info))
            {
                string output = netsh.StandardOutput.ReadToEnd();
                netsh.WaitForExit();
                if (netsh.ExitCode != 0)
                    throw new Exception("netsh " + arguments + " failed: " + output.Trim());
            }
        }
    }
}
