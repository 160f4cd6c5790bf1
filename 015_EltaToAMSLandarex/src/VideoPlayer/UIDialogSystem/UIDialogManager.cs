using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs;
using EltaTo.Media.Video;
using LandarexDialogManager = EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager;
using PlayerCore = EltaTo.AMS.Landarex.Core.PlayerCore;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem
{
    /// <summary>
    /// The player program's dialogs: the Open_* that the pause dialogs call. The stack on the dialog
    /// layer is Landarex's own (with Landarex's core behind it), so showing, layout and action
    /// routing work as in Landarex.
    /// </summary>
    public class UIDialogManager : IActionPerformer
    {
        private readonly FrmMain _core;
        private readonly LandarexDialogManager _dialogs;

        public UIDialogManager(FrmMain core, PlayerCore landarexCore, Panel host)
        {
            if (core == null) throw new ArgumentNullException("core");
            _core = core;
            _dialogs = new LandarexDialogManager(landarexCore, host);
        }

        public FrmMain Core { get { return _core; } }

        public bool IsDialogOpen { get { return _dialogs.IsDialogOpen; } }

        public IUIDialog Show(IUIDialog dialog)
        {
            return _dialogs.Show(dialog);
        }

        /// <summary>
        /// Hands the action to the top dialog; with none open the action stays unhandled.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            _dialogs.PerformAction(actionReqMsg);
        }

        public IUIDialog Open_Bookmarks(VProgram vprogram)
        {
            if (vprogram == null) return null;
            return Show(new UIDVPauseBookmarks(this, vprogram));
        }

        public IUIDialog Open_SelectChapter(int current, int count)
        {
            return Show(new UIDVPauseSelectChapter(this, current, count));
        }

        public IUIDialog Open_Additional(Guid currentProgramGuid, int currentAudio, int currentSubpic, MediaAttributes mediaAttributes)
        {
            return Show(new UIDVPauseAdditional(this, currentProgramGuid, currentAudio, currentSubpic, mediaAttributes));
        }

        public IUIDialog Open_SelectAudioStream(int current, List<StreamAttributes> streams)
        {
            return Show(new UIDVPauseSelectAudio(this, current, streams));
        }

        public IUIDialog Open_SelectSubpicStream(int current, List<StreamAttributes> streams)
        {
            return Show(new UIDVPauseSelectSubpic(this, current, streams));
        }
    }
}
