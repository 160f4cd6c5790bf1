using Microsoft.Win32;
using Alvotor.AppCtrl.Passkey.Management;

namespace Alvotor.AppCtrl.Passkey.Agent
{
    /// <summary>
    /// Downloads and silently installs Passkey on a background thread, then stores the
    /// registration keys and regions.
    /// </summary>
    public class InstallUpdateAgent : InstallAgent
    {
        private const string SETTINGS_KEY = "SOFTWARE\\DVDFab\\Passkey";

        /// <summary>
        /// Null keys (an update of a registered Passkey) leave the stored keys as they are.
        /// </summary>
        public void Install(string url, DVDRegionMode dvdRegion, BDRegionMode bdRegion, string keyBD, string keyDVD)
        {
            Start(url, "PasskeySetup.exe", () =>
            {
                Status("Registering...");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
                {
                    if (keyDVD != null) key.SetValue("DVDKey", keyDVD);
                    if (keyBD != null) key.SetValue("BDKey", keyBD);
                }
                WriteRegions(dvdRegion, bdRegion);
            });
        }

        /// <summary>
        /// Stores the DVD and Blu-ray regions in Passkey's settings.
        /// </summary>
        public static void WriteRegions(DVDRegionMode dvdRegion, BDRegionMode bdRegion)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
            {
                key.SetValue("DVDRegion", (int)dvdRegion);
                key.SetValue("BDRegion", bdRegion.ToString());
            }
        }
    }
}
