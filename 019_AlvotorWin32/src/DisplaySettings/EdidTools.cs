using System;
using Microsoft.Win32;

namespace Alvotor.Win32.DisplaySettings
{
    /// <summary>
    /// Freezes the monitors' EDIDs: each monitor's current EDID (HKLM\SYSTEM\CurrentControlSet\Enum\DISPLAY\
    /// model\instance\Device Parameters\EDID) is copied into the EDID_OVERRIDE key beside it, in 128-byte
    /// blocks named "0", "1", ...; Windows then keeps using it whatever the connected display reports.
    /// </summary>
    public static class EdidTools
    {
        private const string DISPLAY_KEY = @"SYSTEM\CurrentControlSet\Enum\DISPLAY";
        private const string PARAMETERS = "Device Parameters";
        private const string OVERRIDE = "EDID_OVERRIDE";

        private delegate void ParametersAction(RegistryKey parameters);

        private static void ForEachMonitor(bool writable, ParametersAction action)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey display = hklm.OpenSubKey(DISPLAY_KEY))
            {
                if (display == null) return;
                foreach (string model in display.GetSubKeyNames())
                {
                    using (RegistryKey modelKey = display.OpenSubKey(model))
                    {
                        if (modelKey == null) continue;
                        foreach (string instance in modelKey.GetSubKeyNames())
                        {
                            using (RegistryKey parameters = modelKey.OpenSubKey(instance + "\\" + PARAMETERS, writable))
                            {
                                if (parameters != null) action(parameters);
                            }
                        }
                    }
                }
            }
        }

        public static void FreezeAll()
        {
            ForEachMonitor(true, delegate(RegistryKey parameters)
            {
                byte[] edid = parameters.GetValue("EDID") as byte[];
                if (edid == null || edid.Length == 0) return;
                using (RegistryKey over = parameters.CreateSubKey(OVERRIDE))
                {
                    for (int block = 0; block * 128 < edid.Length; block++)
                    {
                        byte[] data = new byte[Math.Min(128, edid.Length - block * 128)];
                        Array.Copy(edid, block * 128, data, 0, data.Length);
                        over.SetValue(block.ToString(), data, RegistryValueKind.Binary);
                    }
                }
            });
        }

        public static void UnfreezeAll()
        {
            ForEachMonitor(true, delegate(RegistryKey parameters)
            {
                if (Array.IndexOf(parameters.GetSubKeyNames(), OVERRIDE) >= 0)
                    parameters.DeleteSubKeyTree(OVERRIDE);
            });
        }

        public static bool AreAnyFrozen()
        {
            bool frozen = false;
            ForEachMonitor(false, delegate(RegistryKey parameters)
            {
                if (Array.IndexOf(parameters.GetSubKeyNames(), OVERRIDE) >= 0)
                    frozen = true;
            });
            return frozen;
        }
    }
}
