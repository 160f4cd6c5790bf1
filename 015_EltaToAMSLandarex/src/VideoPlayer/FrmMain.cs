using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media.Imaging;
using Alvotor.Logging;
using Alvotor.VideoEngine.Component.Forms;
using Alvotor.VideoEngine.Component.Forms.Dialogs;
using Alvotor.VideoEngine.Engine.Bookmarking;
using Alvotor.VideoEngine.Engine.Support;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;
using Alvotor.Win32.WindowMessages;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.VideoPlayer.UIDetail;
using EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem;
using EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using BDPlayList = Alvotor.Bluray.Elements.BDPlayList;
using PlayerCore = EltaTo.AMS.Landarex.Core.PlayerCore;

namespace EltaTo.AMS.Landarex.VideoPlayer
{
    /// <summary>
    /// The player program's window (caption "Video Player (Forms)", which ViaWindowsMessages looks
    /// for). It hosts the engine panel with its popup menu, the detail panels and the dialog layer,
    /// and speaks the engine's side of the protocol with Landarex's VideoPlayerWrapper: EngineReady
    /// once shown, the start parameters on request (clipboard or Startup.xml), player actions in
    /// wParam, PlaybackCompleted when playback ends and TerminateEngine to close.
    /// </summary>
    public class FrmMain : Form
    {
        private static LogMessageSource _logSource = new LogMessageSource("AMS/LandarexVideoPlayer", "FrmMain");

        private readonly VideoEnginePanel _engine = new VideoEnginePanel();
        private readonly EnginePopupMenu _popupMenu;
        private readonly DetailTopPanel _detailTop = new DetailTopPanel();
        private readonly DetailBottomPanel _detailBottom = new DetailBottomPanel();
        private readonly System.Windows.Controls.Grid _dialogLayer = new System.Windows.Controls.Grid();
        private readonly ElementHost _hostTop = new ElementHost();
        private readonly ElementHost _hostBottom = new ElementHost();
        private readonly ElementHost _hostDialog = new ElementHost();
        private readonly System.Windows.Forms.Timer _clock = new System.Windows.Forms.Timer { Interval = 1000 };
        private readonly DirectoryInfo _userSpecificDataLocation = DataLocations.UserSpecific(DataLocations.LANDAREX);
        private readonly PlayerCore _landarexCore;
        private readonly UIDialogManager _dialogManager;
        private readonly string _swSerialNo;
        private StartParameters _start = new StartParameters();
        private List<FileInfo> _playlists = new List<FileInfo>();
        private bool _playing;

        public FrmMain(Dictionary<string, string> switches)
        {
            Text = "Video Player (Forms)";
            BackColor = Color.Black;
            if (switches.ContainsKey("FULLSCREEN")) SetFullscreen(true);
            switches.TryGetValue("SWSERIALNO", out _swSerialNo);
            // The overscan inset Landarex passes keeps the picture inside the visible screen area.
            Padding = new Padding(Inset(switches, "LEFT"), Inset(switches, "TOP"), Inset(switches, "RIGHT"), Inset(switches, "BOTTOM"));

            // Landarex's core, without layers: it names the media server for the edit agent and the
            // cover art comes from its caches.
            _landarexCore = PlayerCore.GetInstance(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory),
                                                   DataLocations.Common(DataLocations.LANDAREX), _userSpecificDataLocation);
            _dialogManager = new UIDialogManager(this, _landarexCore, _dialogLayer);

            _engine.Dock = DockStyle.Fill;
            _hostDialog.Dock = DockStyle.Fill;
            _hostDialog.Child = _dialogLayer;
            _hostDialog.Visible = false;
            _hostTop.Dock = DockStyle.Top;
            _hostTop.Child = _detailTop;
            _hostTop.Visible = false;
            _hostBottom.Dock = DockStyle.Bottom;
            _hostBottom.Child = _detailBottom;
            _hostBottom.Visible = false;
            // Docking runs from the last control added, so the detail strips take their edges first
            // and the dialog layer lies over the engine panel.
            Controls.Add(_hostDialog);
            Controls.Add(_engine);
            Controls.Add(_hostTop);
            Controls.Add(_hostBottom);
            SizeChanged += (sender, e) => { _hostTop.Height = _hostBottom.Height = Math.Max(1, ClientSize.Height / 10); };

            _popupMenu = new EnginePopupMenu(_engine);
            _popupMenu.OnShowControls += sender => Pause();
            _popupMenu.OnIsFullscreen += (object sender, out bool isFullscreen) => { isFullscreen = FormBorderStyle == FormBorderStyle.None; };
            _popupMenu.OnSetFullscreen += (sender, fullscreen) => SetFullscreen(fullscreen);
            _popupMenu.OnIsDetailVisible += (object sender, out bool isVisible) => { isVisible = _hostTop.Visible; };
            _popupMenu.OnSetDetailVisible += (sender, visible) => ShowDetail(visible);
            _popupMenu.OnBookmarkAction += (sender, apply, file) => BookmarkAction(apply, file);
            _popupMenu.OnPosInputRequired += (object sender, TimeSpan value, TimeSpan max, out TimeSpan? newValue) =>
            {
                newValue = Ask("Position", TimeSpan.Zero, value, max, TimeSpan.TryParse);
            };
            _popupMenu.OnIntInputRequired += (object sender, InputMode mode, int min, int value, int max, out int? newValue) =>
            {
                newValue = Ask(mode.ToString(), min, value, max, int.TryParse);
            };

            // Once a second: playback that has stopped (by the popup menu, or at the end of the
            // media) is completed, and the detail panels follow the engine.
            _clock.Tick += (sender, e) =>
            {
                if (_playing && (_engine.TransportState == TransportState.Stopped || _engine.TransportState == TransportState.Disposed)) Complete();
                RefreshDetail();
            };
        }

        #region Window messages

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Respond(ViaWindowsMessages.Command.EngineReady);
        }

        private void Respond(ViaWindowsMessages.Command command)
        {
            WindowMessageTool.PostMessage(ViaWindowsMessages.VideoPlayerHandle, ViaWindowsMessages.AVEResponseID, IntPtr.Zero, new IntPtr((int)command));
        }

        /// <summary>
        /// Requests carry a player action in wParam, or a command in lParam with wParam zero.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)ViaWindowsMessages.AVERequestID)
            {
                if (m.WParam != IntPtr.Zero)
                {
                    // KeyPress carries its key in lParam.
                    var msg = new ActionRequestMessage(PlayerActionHelper.Parse(m.WParam.ToInt32()), PlayerActionSource.UserInterface);
                    if (msg.Action == PlayerAction.KeyPress) msg.Key = (System.Windows.Input.Key)m.LParam.ToInt32();
                    PerformAction(msg);
                }
                else Command(ViaWindowsMessages.CommandHelper.Parse(m.LParam));
                return;
            }
            base.WndProc(ref m);
        }

        private void Command(ViaWindowsMessages.Command command)
        {
            switch (command)
            {
                case ViaWindowsMessages.Command.StartEngineFromClipboard:
                case ViaWindowsMessages.Command.StartEngineFromFile:
                    StartParameters start = null;
                    try
                    {
                        start = Program.ReadStartParameters(command, _userSpecificDataLocation);
                    }
                    catch (Exception ex)
                    {
                        Log("Start parameters unreadable: " + ex.Message, LogLevel.Error);
                    }
                    Play(start);
                    break;
                case ViaWindowsMessages.Command.TerminateEngine:
                    Close();
                    break;
            }
        }

        #endregion

        #region Playback

        /// <summary>
        /// A Blu-ray (its INDEX.BDMV) with more than one playlist at least BlurayPlayListThreshold
        /// long asks which one to play; anything else plays at once. Without a file to play the
        /// playback is over.
        /// </summary>
        private void Play(StartParameters start)
        {
            if (start == null || start.File == null)
            {
                Complete();
                return;
            }
            _start = start;
            _landarexCore.ServerAddress = start.ServerAddress;
            _engine.VideoRenderingPath = start.VideoRenderingPath;
            _engine.AudioRenderingPaths = start.AudioRenderingPaths;

            var titles = new Dictionary<int, TimeSpan>();
            var metadata = new Dictionary<int, UIDVBlurayPlayList.TitleMetadata>();
            _playlists.Clear();
            if (start.File.Name.Equals("INDEX.BDMV", StringComparison.OrdinalIgnoreCase))
            {
                DirectoryInfo folder = new DirectoryInfo(Path.Combine(start.File.DirectoryName, "PLAYLIST"));
                foreach (FileInfo file in folder.Exists ? folder.GetFiles("*.mpls").OrderBy(f => f.Name) : Enumerable.Empty<FileInfo>())
                {
                    TimeSpan duration;
                    try
                    {
                        duration = Alvotor.Bluray.Reader.PlaylistFile(file).PlayList.Duration;
                    }
                    catch
                    {
                        continue;
                    }
                    if (duration < start.BlurayPlayListThreshold) continue;
                    _playlists.Add(file);
                    titles.Add(_playlists.Count, duration);
                    metadata.Add(_playlists.Count, new UIDVBlurayPlayList.TitleMetadata(new BDPlayList(file)));
                }
            }

            if (_playlists.Count <= 1)
            {
                Open(_playlists.Count == 1 ? _playlists[0] : start.File);
                return;
            }
            IUIDialog dialog = _dialogManager.Show(new UIDVBlurayPlayList(_dialogManager, 1, titles, metadata));
            dialog.Helper.OnClosed += (sender, success, data) =>
            {
                UIDVBlurayPlayList.Parameters chosen = data as UIDVBlurayPlayList.Parameters;
                if (success && chosen != null && chosen.Index >= 1 && chosen.Index <= _playlists.Count) Open(_playlists[chosen.Index - 1]);
                else Complete();
                UpdateDialogLayer();
            };
            UpdateDialogLayer();
        }

        private void Open(FileInfo file)
        {
            _engine.Source = file;
            // The zoom saved for the program (Save Zoom in the pause menu).
            VProgram program = _start.VMediumEnvelope != null && _start.VMediumEnvelope.Programs != null ? _start.VMediumEnvelope.FindProgram(_start.ProgramGuid) : null;
            if (program != null)
                _engine.Stretch = program.ZoomMode == ZoomMode.Stretch ? StretchMode.Fill : program.ZoomMode == ZoomMode.Zoom ? StretchMode.UniformToFill : StretchMode.Uniform;
            if (_start.StartBookmark != null)
                Seek(_start.StartBookmark.Title, _start.StartBookmark.Position, _start.StartBookmark.Audio, _start.StartBookmark.Subpic);
            else if (!_start.TryToPlayMovie && IsServerProgram)
                // Resume: from where this player left the medium.
                PlayerBookmarks.FindResumePoint(_start, SwSerialNo, point => BeginInvoke(new Action(() => Seek(point.Title, point.Position, point.Audio, point.Subpic))));
            _engine.TransportState = TransportState.Playing;
            _playing = true;
            _clock.Start();
            _detailTop.Video_OnMediaOpened(_engine);
            RefreshDetail();
        }

        private void Seek(int title, long position, int audio, int subpic)
        {
            if (title > 0) _engine.Title = title;
            _engine.Position = position;
            if (audio > 0) _engine.Audio = audio;
            if (subpic > 0) _engine.Subpic = subpic;
        }

        /// <summary>
        /// A server program keeps its resume point before Landarex hears of the end (and closes
        /// the player).
        /// </summary>
        private void Complete()
        {
            if (_playing && IsServerProgram)
                PlayerBookmarks.KeepResumePoint(_start, SwSerialNo, _landarexCore.SnebsClient.NiceName, _engine, (sender, bookmarks, cancelled, error) =>
                {
                    if (error != null) Log("Resume point not kept: " + error.Message, LogLevel.Warning);
                    BeginInvoke(new Action(() => Respond(ViaWindowsMessages.Command.PlaybackCompleted)));
                });
            else
                Respond(ViaWindowsMessages.Command.PlaybackCompleted);
            _playing = false;
            _engine.TransportState = TransportState.Stopped;
        }

        private bool IsServerProgram
        {
            get { return _start.ServerAddress != null && _start.VMediumEnvelope != null && _start.VMediumEnvelope.Medium != null; }
        }

        /// <summary>
        /// The /SwSerialNo switch, else the start parameters' serial number.
        /// </summary>
        private string SwSerialNo
        {
            get { return String.IsNullOrWhiteSpace(_swSerialNo) ? _start.SwSerialNo : _swSerialNo; }
        }

        /// <summary>
        /// Open dialogs take every action; otherwise the transport actions drive the engine.
        /// </summary>
        private void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (!actionReqMsg.IsValid()) return;
            if (_dialogManager.IsDialogOpen)
            {
                _dialogManager.PerformAction(actionReqMsg);
                UpdateDialogLayer();
                return;
            }
            switch (actionReqMsg.Action)
            {
                case PlayerAction.Transport_Play:
                    _engine.TransportState = TransportState.Playing;
                    break;
                case PlayerAction.Transport_Pause:
                    if (_engine.TransportState == TransportState.Paused) _engine.TransportState = TransportState.Playing;
                    else Pause();
                    break;
                case PlayerAction.Transport_Stop:
                case PlayerAction.Cancel:
                    Complete();
                    break;
                case PlayerAction.Transport_Prev:
                    _engine.ChapterPrev();
                    break;
                case PlayerAction.Transport_Next:
                    _engine.ChapterNext();
                    break;
                case PlayerAction.Transport_Rewind:
                    _engine.Rewind();
                    break;
                case PlayerAction.Transport_FastForward:
                    _engine.FastForward();
                    break;
                case PlayerAction.Detail_Show:
                    ShowDetail(!_hostTop.Visible);
                    break;
                // Disc menus, streams, skips, volume and the digit jumps as the popup menu does them.
                case PlayerAction.Cursor_Scroll_Up:
                    _engine.CursorMove(CursorAction.Up);
                    break;
                case PlayerAction.Cursor_Scroll_Down:
                    _engine.CursorMove(CursorAction.Down);
                    break;
                case PlayerAction.Cursor_Scroll_Left:
                    _engine.CursorMove(CursorAction.Left);
                    break;
                case PlayerAction.Cursor_Scroll_Right:
                    _engine.CursorMove(CursorAction.Right);
                    break;
                case PlayerAction.Enter:
                    _engine.CursorMove(CursorAction.Select);
                    break;
                case PlayerAction.Menu:
                    _engine.Menu(MenuAction.TopMenu);
                    break;
                case PlayerAction.Stream_Audio_Next:
                    _engine.AudioNext();
                    break;
                case PlayerAction.Stream_Subpic_Next:
                    _engine.SubpicNext();
                    break;
                case PlayerAction.Stream_Subpic_ToggleOnOff:
                    _engine.SubpicVisible = !_engine.SubpicVisible;
                    break;
                case PlayerAction.SeekForward:
                    _engine.PositionAsTimeSpan = _engine.PositionAsTimeSpan.Add(TimeSpan.FromMinutes(1));
                    break;
                case PlayerAction.SeekBackward:
                    _engine.PositionAsTimeSpan = _engine.PositionAsTimeSpan.Subtract(TimeSpan.FromSeconds(30));
                    break;
                case PlayerAction.VolumeUp:
                    _engine.Volume += 0.05;
                    break;
                case PlayerAction.VolumeDown:
                    _engine.Volume -= 0.05;
                    break;
                case PlayerAction.MuteOn:
                    // The remotes' mute buttons toggle.
                    _engine.Mute = !_engine.Mute;
                    break;
                case PlayerAction.KeyPress:
                    // A digit jumps to that tenth of the media.
                    if (actionReqMsg.Key >= System.Windows.Input.Key.D0 && actionReqMsg.Key <= System.Windows.Input.Key.D9)
                        _engine.Position = (long)(_engine.Duration * ((actionReqMsg.Key - System.Windows.Input.Key.D0) / 10.0));
                    break;
            }
            RefreshDetail();
        }

        #endregion

        #region Pause menu

        /// <summary>
        /// Pauses and opens the pause menu with the engine's chapter, audio and subpicture state.
        /// </summary>
        private void Pause()
        {
            if (_dialogManager.IsDialogOpen) return;
            _engine.TransportState = TransportState.Paused;
            IUIDialog dialog = _dialogManager.Show(new UIDVPause(_dialogManager, this, _start.VMediumEnvelope, _engine.EngineType == EngineType.Dvd,
                                                                 _engine.Chapter, _engine.ChapterCount, _engine.Audio, _engine.Subpic, _engine.MediaAttributes));
            dialog.Helper.OnClosed += Pause_OnClosed;
            UpdateDialogLayer();
        }

        /// <summary>
        /// A choice is carried out and playback resumes; closing without one (Back, or Close in the
        /// additional menu) leaves the player paused.
        /// </summary>
        private void Pause_OnClosed(IUIDialog sender, bool success, object data)
        {
            UIDVPause.Parameters chosen = data as UIDVPause.Parameters;
            if (success && chosen != null)
            {
                bool resume = true;
                switch (chosen.Action)
                {
                    case UIDVPause.Action.Bookmark:
                        VBookmarkData bookmark = chosen.Data as VBookmarkData;
                        if (bookmark != null) Seek(bookmark.Title, bookmark.Position, bookmark.Audio, bookmark.Subpic);
                        break;
                    case UIDVPause.Action.Menu:
                        _engine.Menu(MenuAction.Root);
                        break;
                    case UIDVPause.Action.Chapter:
                        _engine.Chapter = chosen.Index;
                        break;
                    case UIDVPause.Action.Audio:
                        _engine.Audio = chosen.Index;
                        break;
                    case UIDVPause.Action.Subpic:
                        // 0 is the dialog's "None" entry.
                        _engine.SubpicVisible = chosen.Index > 0;
                        if (chosen.Index > 0) _engine.Subpic = chosen.Index;
                        break;
                    case UIDVPause.Action.ToggleDetail:
                        ShowDetail(!_hostTop.Visible);
                        resume = false;
                        break;
                    case UIDVPause.Action.ZoomCycle:
                        _engine.Stretch = _engine.Stretch == StretchMode.Uniform ? StretchMode.Fill
                                        : _engine.Stretch == StretchMode.Fill ? StretchMode.UniformToFill : StretchMode.Uniform;
                        resume = false;
                        break;
                    case UIDVPause.Action.ZoomSave:
                        // The program's zoom is kept by the media server (VProgram.ZoomMode).
                        if (_landarexCore.ServerAddress != null && chosen.CurrentProgramGuid != Guid.Empty)
                            _landarexCore.GetAgent_EditVideo<VProgram>().StartEdit(new List<Guid> { chosen.CurrentProgramGuid }, null,
                                _engine.Stretch == StretchMode.Fill ? ZoomMode.Stretch : _engine.Stretch == StretchMode.UniformToFill ? ZoomMode.Zoom : ZoomMode.BestFit);
                        resume = false;
                        break;
                }
                if (resume) _engine.TransportState = TransportState.Playing;
            }
            UpdateDialogLayer();
            RefreshDetail();
        }

        /// <summary>
        /// A create row of the bookmark dialog, at the engine's current point.
        /// </summary>
        public void CreateBookmark(VProgram program, VBookmark row, string description)
        {
            PlayerBookmarks.Create(_start.ServerAddress, program, row, PlayerBookmarks.At(_engine), description, (sender, cancelled, error) =>
            {
                if (error != null) Log("Bookmarks not saved: " + error.Message, LogLevel.Warning);
            });
        }

        /// <summary>
        /// Shown by the pause menu; from the start parameters.
        /// </summary>
        public bool ShowFullReleaseDate
        {
            get { return _start.ShowFullReleaseDate; }
        }

        /// <summary>
        /// Video cover art by its MD5 from the media server the start parameters name (through
        /// Landarex's cover-art caches; the stock image until it has arrived).
        /// </summary>
        public BitmapImage GetCoverArt(string md5)
        {
            return _landarexCore.GetVideoCoverArt_FromMemory(md5, 0, 0);
        }

        private void UpdateDialogLayer()
        {
            _hostDialog.Visible = _dialogManager.IsDialogOpen;
        }

        #endregion

        #region Popup menu

        /// <summary>
        /// The popup menu's bookmark: the engine's current point as the start parameters' Bookmark,
        /// saved to or applied from a file the user picks, or the clipboard.
        /// </summary>
        private void BookmarkAction(bool apply, bool file)
        {
            var serializer = new DataContractSerializer(typeof(Bookmark));
            try
            {
                if (apply)
                {
                    Bookmark bookmark;
                    if (file)
                        using (var dialog = new OpenFileDialog { Filter = BOOKMARK_FILES })
                        {
                            if (dialog.ShowDialog(this) != DialogResult.OK) return;
                            using (Stream stream = dialog.OpenFile()) bookmark = (Bookmark)serializer.ReadObject(stream);
                        }
                    else
                        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Clipboard.GetText())))
                            bookmark = (Bookmark)serializer.ReadObject(stream);
                    Seek(bookmark.Title, bookmark.Position, bookmark.Audio, bookmark.Subpic);
                    return;
                }
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, new Bookmark(_engine.Title, _engine.Position, _engine.Audio, _engine.Subpic));
                    if (!file)
                    {
                        Clipboard.SetText(Encoding.UTF8.GetString(stream.ToArray()));
                        return;
                    }
                    using (var dialog = new SaveFileDialog { Filter = BOOKMARK_FILES })
                        if (dialog.ShowDialog(this) == DialogResult.OK) File.WriteAllBytes(dialog.FileName, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log("Bookmark not " + (apply ? "applied: " : "saved: ") + ex.Message, LogLevel.Warning);
            }
        }

        private const string BOOKMARK_FILES = "Bookmarks (*.xml)|*.xml|All files (*.*)|*.*";

        private delegate bool TryParse<T>(string text, out T value);

        /// <summary>
        /// The popup menu's Set... input: the current value to edit; null unless OK gives a value
        /// within min and max.
        /// </summary>
        private T? Ask<T>(string name, T min, T value, T max, TryParse<T> parse) where T : struct, IComparable<T>
        {
            using (var form = new Form { Text = name, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                                         StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(260, 90) })
            {
                var text = new TextBox { Text = value.ToString(), Location = new Point(10, 30), Width = 240 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(94, 60) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(175, 60) };
                form.Controls.AddRange(new System.Windows.Forms.Control[] { new Label { Text = name + " (" + min + " to " + max + "):", Location = new Point(10, 10), AutoSize = true }, text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                T result;
                if (form.ShowDialog(this) == DialogResult.OK && parse(text.Text, out result) && result.CompareTo(min) >= 0 && result.CompareTo(max) <= 0) return result;
                return null;
            }
        }

        #endregion

        #region Detail panels and screen

        private void ShowDetail(bool visible)
        {
            _hostTop.Visible = _hostBottom.Visible = visible;
            RefreshDetail();
        }

        /// <summary>
        /// The detail panels show the engine's state as it is now.
        /// </summary>
        private void RefreshDetail()
        {
            if (!_hostTop.Visible) return;
            _detailTop.Video_OnTransportStateChanged(_engine, _engine.TransportState);
            _detailTop.Video_OnSpeedChanged(_engine, _engine.Speed);
            _detailTop.Video_OnTitleChanged(_engine, _engine.Title, _engine.TitleCount);
            _detailTop.Video_OnChapterChanged(_engine, _engine.Chapter, _engine.ChapterCount);
            _detailBottom.Video_OnPositionAsTimeSpanChanged(_engine, _engine.PositionAsTimeSpan, _engine.DurationAsTimeSpan);
            _detailBottom.Video_OnDurationAsTimeSpanChanged(_engine, _engine.DurationAsTimeSpan);
            _detailBottom.Video_OnAudioChanged(_engine, _engine.Audio, _engine.AudioCount, Language(_engine.MediaAttributes.Audio.AvailableStreams, _engine.Audio));
            _detailBottom.Video_OnAngleChanged(_engine, _engine.Angle, _engine.AngleCount);
            _detailBottom.Video_OnSubpicChanged(_engine, _engine.Subpic, _engine.SubpicCount, Language(_engine.MediaAttributes.Video.AvailableSubpicStreams, _engine.Subpic), _engine.SubpicVisible);
            _detailBottom.Video_OnClosedCapChanged(_engine, _engine.ClosedCap);
            _detailBottom.Clock_Tick(_clock, EventArgs.Empty);
        }

        /// <summary>
        /// The language of the 1-based stream, or null.
        /// </summary>
        private static CultureInfo Language(List<StreamAttributes> streams, int index)
        {
            return index >= 1 && index <= streams.Count ? streams[index - 1].Language : null;
        }

        private void SetFullscreen(bool fullscreen)
        {
            FormBorderStyle = fullscreen ? FormBorderStyle.None : FormBorderStyle.Sizable;
            WindowState = fullscreen ? FormWindowState.Maximized : FormWindowState.Normal;
        }

        private static int Inset(Dictionary<string, string> switches, string name)
        {
            double value;
            string text;
            return switches.TryGetValue(name, out text) && double.TryParse(text, out value) && value > 0 ? (int)value : 0;
        }

        #endregion

        private static void Log(string message, LogLevel level)
        {
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
    }
}
