using System;
using Alvotor.AppCtrl.Passkey.Agent;
using Alvotor.AppCtrl.Passkey.Management;
using EltaTo.AMS.Landarex.Core;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc
{
    /// <summary>
    /// The DVD and Blu-ray region choice of the AnyDVD or Passkey regions dialog: preset from the
    /// configuration, stepped by the dialog's buttons and saved back to it.
    /// </summary>
    public class DiscRegionChoice
    {
        #region Vars
        private readonly bool _passkey;
        private int _dvdRegion;
        private int _bdIndex;
        #endregion

        /// <summary>
        /// AnyDVD removes the Blu-ray region code ("Auto") or not ("Off"); Passkey plays as region
        /// A, B or C. A Blu-ray choice not among these starts at the first.
        /// </summary>
        public DiscRegionChoice(bool passkey, int dvdRegion, string bdRegion)
        {
            _passkey = passkey;
            _dvdRegion = dvdRegion;
            _bdIndex = Math.Max(0, Array.IndexOf(this.BdRegions, bdRegion));
        }

        /// <summary>
        /// The choice as the configuration holds it for AnyDVD or Passkey. (The configuration is
        /// taken by the methods only, so that the choice loads without WPF.)
        /// </summary>
        public static DiscRegionChoice FromConfiguration(Configuration config, bool passkey)
        {
            if (passkey) return new DiscRegionChoice(true, config.PasskeyDvdRegion, config.PasskeyBdRegion);
            return new DiscRegionChoice(false, config.AnyDvdDvdRegion, config.AnyDvdBdRegionRemoval ? "Auto" : "Off");
        }

        #region Properties
        public int DvdRegion
        {
            get { return _dvdRegion; }
        }

        public string BdRegion
        {
            get { return this.BdRegions[_bdIndex]; }
        }

        public string[] BdRegions
        {
            get { return _passkey ? new[] { "A", "B", "C" } : new[] { "Off", "Auto" }; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The next DVD region, 8 wrapping round to 1.
        /// </summary>
        public void NextDvdRegion()
        {
            _dvdRegion = _dvdRegion % 8 + 1;
        }

        /// <summary>
        /// The next Blu-ray choice, the last wrapping round to the first.
        /// </summary>
        public void NextBdRegion()
        {
            _bdIndex = (_bdIndex + 1) % this.BdRegions.Length;
        }

        /// <summary>
        /// Saves the choice to the configuration; Passkey also gets it in its settings, as after an
        /// install.
        /// </summary>
        public void Save(Configuration config)
        {
            if (!_passkey)
            {
                config.AnyDvdDvdRegion = _dvdRegion;
                config.AnyDvdBdRegionRemoval = (this.BdRegion == "Auto");
                return;
            }
            config.PasskeyDvdRegion = _dvdRegion;
            config.PasskeyBdRegion = this.BdRegion;
            InstallUpdateAgent.WriteRegions(DVDRegionModeHelper.FromInt(_dvdRegion), BDRegionModeHelper.FromString(this.BdRegion));
        }
        #endregion
    }
}
