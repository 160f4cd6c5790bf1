using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Core.OpticalDrive;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Stock;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.ParentalControl;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.License;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine.AudioWizard;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Network;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.ParentalControl;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.PlexMC;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video;
using EltaTo.Media.Video;

namespace EltaTo.AMS.Landarex.UIDialogSystem
{
    /// <summary>
    /// The dialog stack on the main window's dialog layer. Each Open_* creates its dialog, shows it
    /// on top of the layer and hands it back, so the caller can attach Helper.OnClosed for the result.
    /// Actions go to the top dialog only; a dialog leaves the layer when its helper reports it closed.
    /// </summary>
    public partial class UIDialogManager : IActionPerformer
    {
        private static LogMessageSource _logSource = new LogMessageSource("Landarex", "UIDialogManager");

        private readonly List<IUIDialog> _dialogs = new List<IUIDialog>();
        private readonly Panel _host;
        private readonly PlayerCore _core;

        public PlayerCore Core { get { return _core; } }

        /// <summary>
        /// The dialog layer the dialogs are shown on.
        /// </summary>
        public Panel Host { get { return _host; } }

        public UIDialogManager(PlayerCore core, Panel host)
        {
            if (host == null) throw new ArgumentNullException("host");
            _core = core;
            _host = host;
            _host.SizeChanged += (sender, e) => { LayoutAll(); };
        }

        #region Stack

        /// <summary>
        /// True while at least one dialog is open; the core then sends every action here first.
        /// </summary>
        public bool IsDialogOpen { get { lock (_dialogs) { return _dialogs.Count > 0; } } }

        public IUIDialog TopDialog { get { lock (_dialogs) { return _dialogs.Count > 0 ? _dialogs[_dialogs.Count - 1] : null; } } }

        /// <summary>
        /// Puts a dialog on top of the layer, lays it out to the layer's size and removes it again
        /// when its helper reports it closed. Returns the dialog, or null for none.
        /// </summary>
        public IUIDialog Show(IUIDialog dialog)
        {
            if (dialog == null) return null;
            UIElement element = dialog as UIElement;
            lock (_dialogs) { _dialogs.Add(dialog); }
            if (element != null)
            {
                if (element is FrameworkElement)
                {
                    ((FrameworkElement)element).HorizontalAlignment = HorizontalAlignment.Center;
                    ((FrameworkElement)element).VerticalAlignment = VerticalAlignment.Center;
                }
                _host.Children.Add(element);
                element.Focus();
            }
            dialog.Helper.OnClosed += Dialog_OnClosed;
            dialog.PerformLayout(_host.ActualHeight, _host.ActualWidth);
            return dialog;
        }

        private void Dialog_OnClosed(IUIDialog sender, bool success, object data)
        {
            if (sender == null) return;
            sender.Helper.OnClosed -= Dialog_OnClosed;
            lock (_dialogs) { _dialogs.Remove(sender); }
            UIElement element = sender as UIElement;
            if (element != null) _host.Children.Remove(element);
        }

        private void LayoutAll()
        {
            IUIDialog[] dialogs;
            lock (_dialogs) { dialogs = _dialogs.ToArray(); }
            foreach (var dialog in dialogs)
                dialog.PerformLayout(_host.ActualHeight, _host.ActualWidth);
        }

        /// <summary>
        /// Hands the action to the top dialog; with none open the action stays unhandled.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null) return;
            IUIDialog top = TopDialog;
            if (top == null) return;
            try
            {
                top.PerformAction(actionReqMsg);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Log(new LogMessage(_logSource, "Dialog action failed: " + ex.Message, LogLevel.Error));
            }
        }

        #endregion

        #region Keyboards and stock dialogs (014)

        public IUIDialog Open_Keyboard_Full(string caption, string text, TimeSpan? autoClose = null)
        {
            return Show(new UIDKeyboardFull(caption, text, autoClose ?? TimeSpan.Zero));
        }

        public IUIDialog Open_Keyboard_Number(string caption, string text, TimeSpan? autoClose = null)
        {
            return Show(new UIDKeyboardNumber(caption, text, autoClose ?? TimeSpan.Zero));
        }

        public IUIDialog Open_Stock_Confirmation(string title, string message, string okLabel, string okDescr, string cancelLabel, string cancelDescr, double heightPercent, double widthPercent)
        {
            return Show(new UIDStockConfirmation(title, message, okLabel, okDescr, cancelLabel, cancelDescr, heightPercent, widthPercent));
        }

        #endregion

        #region Video action and disc dialogs, AnyDVD and Passkey install, remove, regions and update

        public IUIDialog Open_Video_Disc(OpticalDiscInfo disc) { return (disc == null) ? null : Show(new UIDVDisc(this, disc)); }
        public IUIDialog Open_Video_Action(EltaTo.Media.Video.VProgram program) { return (program == null) ? null : Show(new UIDVAction(this, program)); }
        public IUIDialog Open_Setup_Disc_AnyDVDInstall() { return Show(new UIDSetupDiscInstall(this, UIDSetupDiscInstall.Product.AnyDVD, UIDSetupDiscInstall.Operation.Install)); }
        public IUIDialog Open_Setup_Disc_AnyDVDRegions() { return Show(new UIDSetupDiscRegions(this, false)); }
        public IUIDialog Open_Setup_Disc_AnyDVDRemove() { return Show(new UIDSetupDiscInstall(this, UIDSetupDiscInstall.Product.AnyDVD, UIDSetupDiscInstall.Operation.Remove)); }
        public IUIDialog Open_Setup_Disc_AnyDVDUpdate() { return Show(new UIDSetupDiscInstall(this, UIDSetupDiscInstall.Product.AnyDVD, UIDSetupDiscInstall.Operation.Update)); }
        public IUIDialog Open_Setup_Disc_PasskeyRegions() { return Show(new UIDSetupDiscRegions(this, true)); }
        public IUIDialog Open_Setup_Disc_PasskeyRemove() { return Show(new UIDSetupDiscInstall(this, UIDSetupDiscInstall.Product.Passkey, UIDSetupDiscInstall.Operation.Remove)); }
        public IUIDialog Open_Setup_Disc_PasskeyUpdate() { return Show(new UIDSetupDiscInstall(this, UIDSetupDiscInstall.Product.Passkey, UIDSetupDiscInstall.Operation.Update)); }

        #endregion

        #region Dialogs of 016 (UIDialogSystem/Dialogs): one Open_* each, created and passed to Show

        /// <summary>
        /// The main menu closes with the chosen action (mode, filter, sort, detail, disc, jump or
        /// setup), which is handed on to the core like any other action.
        /// </summary>
        public IUIDialog Open_MainMenu(string descriptionFilter, string descriptionSort, string descriptionDetail)
        {
            IUIDialog dialog = Show(new UIDMainMenu(this, descriptionFilter, descriptionSort, descriptionDetail));
            dialog.Helper.OnClosed += (sender, success, data) =>
            {
                ActionRequestMessage chosen = data as ActionRequestMessage;
                if (success && chosen != null && Core != null) Core.PerformAction(chosen);
            };
            return dialog;
        }

        public IUIDialog Open_Power() { return Show(new UIDPower(this)); }

        public IUIDialog Open_Parental_Password(UIDEnterParentalPassword.PerformWhenAccepted performWhenAccepted) { return Show(new UIDEnterParentalPassword(this, performWhenAccepted)); }
        public IUIDialog Open_Parental_LiftRestriction() { return Show(new UIDLiftParentalRestriction(this)); }
        public IUIDialog Open_Parental_ReinstateRestriction() { return Show(new UIDReinstateParentalRestriction(this)); }

        public IUIDialog Open_Setup() { return Show(new UIDSetup(this)); }
        public IUIDialog Open_Setup_Information() { return Show(new UIDSetupInformation()); }
        public IUIDialog Open_Setup_License() { return Show(new UIDSetupLicense(this)); }
        public IUIDialog Open_Setup_License_HWSN() { return Show(new UIDSetupLicenseHWSN(this)); }
        public IUIDialog Open_Setup_Network() { return Show(new UIDSetupNetwork(this)); }
        public IUIDialog Open_Setup_Network_Interface(string interfaceName) { return Show(new UIDSetupNetworkInterface(this, interfaceName)); }
        public IUIDialog Open_Setup_Network_NiceName(string niceName) { return Show(new UIDSetupNetworkNiceName(this, niceName)); }
        public IUIDialog Open_Setup_PlexMC() { return Show(new UIDSetupPlexMC(this)); }
        public IUIDialog Open_Setup_Parental() { return Show(new UIDSetupParental(this)); }
        public IUIDialog Open_Setup_Parental_Level() { return Show(new UIDSetupParentalLevel(this)); }

        public IUIDialog Open_Setup_Disc() { return Show(new UIDSetupDisc(this)); }
        public IUIDialog Open_Setup_Disc_Action() { return Show(new UIDSetupDiscAction(this)); }
        public IUIDialog Open_Setup_Disc_AnyDVD() { return Show(new UIDSetupDiscAnyDVD(this)); }
        public IUIDialog Open_Setup_Disc_AnyDVDDownloadUrl() { return Show(new UIDSetupDiscAnyDVDDownloadUrl(this)); }
        public IUIDialog Open_Setup_Disc_Passkey() { return Show(new UIDSetupDiscPasskey(this)); }
        public IUIDialog Open_Setup_Disc_PasskeyInstall() { return Show(new UIDSetupDiscInstall(this, UIDSetupDiscInstall.Product.Passkey, UIDSetupDiscInstall.Operation.Install)); }
        public IUIDialog Open_Setup_Disc_PasskeyVersionUrl() { return Show(new UIDSetupDiscPasskeyVersionUrl(this)); }

        public IUIDialog Open_Setup_Machine() { return Show(new UIDSetupMachine(this)); }
        public IUIDialog Open_Setup_Machine_DateTime() { return Show(new UIDSetupMachineDateTime(this)); }
        public IUIDialog Open_Setup_Machine_TimeZone() { return Show(new UIDSetupMachineTimeZone(this)); }
        public IUIDialog Open_Setup_Machine_Power() { return Show(new UIDSetupMachinePower(this)); }
        public IUIDialog Open_Setup_Machine_UI() { return Show(new UIDSetupMachineUI(this)); }
        public IUIDialog Open_Setup_Machine_Config() { return Show(new UIDSetupMachineConfig(this)); }
        public IUIDialog Open_Setup_Machine_Wallpaper() { return Show(new UIDSetupMachineWallpaper(this)); }
        public IUIDialog Open_Setup_Machine_Curtain() { return Show(new UIDSetupMachineCurtain(this)); }
        public IUIDialog Open_Setup_Machine_StartupImage() { return Show(new UIDSetupMachineStartupImage(this)); }
        public IUIDialog Open_Setup_Machine_Upgrade(EltaTo.IWS.Licensing.License license) { return Show(new UIDSetupMachineUpgrade(this, license)); }
        public IUIDialog Open_Setup_Machine_Video() { return Show(new UIDSetupMachineVideo(this)); }

        /// <summary>
        /// With audio presets present (PlayerCore.AUDIO_WIZARD_FILE_NAME in the common Landarex
        /// folder) the audio wizard opens; without any, the list of output devices.
        /// </summary>
        public IUIDialog Open_Setup_Machine_Audio()
        {
            AudioWizardConfiguration config = Core.LoadAudioWizardConfiguration();
            if (config != null && config.Entries.Count > 0) return Show(new UIDSetupMachineAudioWizard(this, config));
            return Show(new UIDSetupMachineAudioOutput(this));
        }

        public IUIDialog Open_Setup_Machine_VideoResolution() { return Show(new UIDSetupMachineVideoResolution(this)); }
        public IUIDialog Open_Setup_Machine_VideoOverscan() { return Show(new UIDSetupMachineVideoOverscan(this)); }
        public IUIDialog Open_Setup_Machine_VideoEdid() { return Show(new UIDSetupMachineVideoEdid(this)); }
        public IUIDialog Open_Setup_Machine_VideoEdidConfirmFreeze() { return Show(new UIDSetupMachineVideoEdidConfirmFreeze(this)); }
        public IUIDialog Open_Setup_Machine_VideoScreenSaver() { return Show(new UIDSetupMachineVideoScreenSaver(this)); }
        public IUIDialog Open_Setup_Machine_VideoServer() { return Show(new UIDSetupMachineVideoServer(this)); }

        public IUIDialog Open_Setup_Video() { return Show(new UIDSetupVideo(this)); }
        public IUIDialog Open_Setup_Video_Underscan() { return Show(new UIDSetupVideoUnderscan(this, Core.VideoUnderscanLayer)); }
        public IUIDialog Open_Setup_Video_BD() { return Show(new UIDSetupVideoBD(this)); }
        public IUIDialog Open_Setup_Video_DVD() { return Show(new UIDSetupVideoDVD(this)); }
        public IUIDialog Open_Setup_Video_File() { return Show(new UIDSetupVideoFile(this)); }
        public IUIDialog Open_Setup_Video_AVC() { return Show(new UIDSetupVideoAVC(this)); }
        public IUIDialog Open_Setup_Video_Arcsoft() { return Show(new UIDSetupVideoArcsoft3D(this)); }
        public IUIDialog Open_Setup_Video_MPC() { return Show(new UIDSetupVideoMPC(this)); }
        public IUIDialog Open_Setup_Video_MPC_Audio() { return Show(new UIDSetupVideoMPCAudio(this)); }
        public IUIDialog Open_Setup_Video_MPC_VideoColor() { return Show(new UIDSetupVideoMPCVideoColor(this)); }
        public IUIDialog Open_Setup_Video_Advanced() { return Show(new UIDSetupVideoAdvanced(this)); }

        public IUIDialog Open_Video_Disc_Cancel() { return Show(new UIDVDiscCancel(this)); }
        public IUIDialog Open_Video_SeriesFilter(string filterKind, string filterValue) { return Show(new UIDVSeriesFilter(this, filterKind, filterValue)); }
        public IUIDialog Open_Video_SeriesSort(string sortField) { return Show(new UIDVSeriesSort(this, sortField)); }
        public IUIDialog Open_Video_SeriesLetterJump(string currentLetter) { return Show(new UIDVSeriesLetterJump(this, currentLetter)); }
        public IUIDialog Open_Video_Advanced(EltaTo.Media.Video.VProgram program) { return Show(new UIDVAdvanced(this, program)); }
        public IUIDialog Open_Video_Resume(Guid programGuid) { return Show(new UIDVResume(this, programGuid)); }

        #endregion
    }
}
