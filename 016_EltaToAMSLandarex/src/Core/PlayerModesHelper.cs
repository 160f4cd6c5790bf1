using System.Collections.Generic;

namespace EltaTo.AMS.Landarex.Core
{
    public static class PlayerModesHelper
    {
        /// <summary>
        /// The next mode after this one (in enum order, wrapping) that is present and enabled in
        /// the availability map; the mode itself when no other is.
        /// </summary>
        public static PlayerModes NextMode(this PlayerModes mode, Dictionary<PlayerModes, bool> availability)
        {
            PlayerModes[] modes = { PlayerModes.None, PlayerModes.Video, PlayerModes.Audio, PlayerModes.Image, PlayerModes.PlexMC };
            int start = System.Array.IndexOf(modes, mode);
            for (int i = 1; i <= modes.Length; i++)
            {
                PlayerModes candidate = modes[(start + i) % modes.Length];
                if (candidate == PlayerModes.None) continue;
                bool enabled;
                if (availability != null && availability.TryGetValue(candidate, out enabled) && enabled) return candidate;
            }
            return mode;
        }
    }
}
