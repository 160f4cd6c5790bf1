using System;
using EltaTo.AMS.Landarex.Control;
using EltaTo.SNEBS;

namespace EltaTo.AMS.Landarex.Core
{
    /// <summary>
    /// Sorts what the rest of the system sends a running player over SNEBS, for PlayerCore to act
    /// on: the media server's library events (VIDEO_*, CATEGORY_*, GENRE_*, PARTICIPANT_*), the
    /// licence agent's licence events, and the "all players" power commands of
    /// UIDSetupMachinePower.
    /// </summary>
    public class PlayerSnebsListener
    {
        public delegate void PowerRequestDelegate(PlayerAction action);

        /// <summary>Raised when the server's video library or its filter choices changed.</summary>
        public event Action OnLibraryChanged;

        /// <summary>Raised when the licence agent has a new or refreshed licence.</summary>
        public event Action OnLicenseChanged;

        /// <summary>Raised with Power_Off (PLAYER_SHUTDOWN_NOW) or Power_Restart (PLAYER_REBOOT_NOW).</summary>
        public event PowerRequestDelegate OnPowerRequest;

        public PlayerSnebsListener(SNEBSClient client)
        {
            if (client == null) throw new ArgumentNullException("client");
            client.OnMessage += Client_OnMessage;
        }

        private void Client_OnMessage(SNEBSMessage message)
        {
            if (message == null || string.IsNullOrEmpty(message.URI)) return;
            string uri = message.URI;

            if (uri.Equals(SNEBSURI.PLAYER_SHUTDOWN_NOW, StringComparison.OrdinalIgnoreCase)) RequestPower(PlayerAction.Power_Off);
            else if (uri.Equals(SNEBSURI.PLAYER_REBOOT_NOW, StringComparison.OrdinalIgnoreCase)) RequestPower(PlayerAction.Power_Restart);
            else if (uri.Equals(SNEBSURI.LICENSEAGENT_LICENSE_AVAILABLE, StringComparison.OrdinalIgnoreCase) ||
                     uri.Equals(SNEBSURI.LICENSEAGENT_LICENSE_UPDATED, StringComparison.OrdinalIgnoreCase))
                Raise(OnLicenseChanged);
            else if (uri.Equals(SNEBSURI.STORAGE_LOCATION_REMOVED, StringComparison.OrdinalIgnoreCase) || uri.StartsWith("/video/", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("/category/", StringComparison.OrdinalIgnoreCase) ||
                     uri.StartsWith("/genre/", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("/participant/", StringComparison.OrdinalIgnoreCase))
                Raise(OnLibraryChanged);
        }

        private void RequestPower(PlayerAction action)
        {
            PowerRequestDelegate handler = OnPowerRequest;
            if (handler != null) handler(action);
        }

        private static void Raise(Action handler)
        {
            if (handler != null) handler();
        }
    }
}
