/*
 * Builds a right-click context menu for a video engine panel and turns each menu choice into a
 * call or property change on that panel, or into an event raised to the hosting code. The
 * constructor creates the whole item tree and wires every Click handler to the engine passed in.
 * It also hooks the engine's MouseClick, so a right click shows the menu at the pointer. Choices
 * the menu cannot settle alone (picking media, typing a number or time, bookmarks, fullscreen and
 * the detail panel) go out through custom events whose handler lists share one lock. Several items
 * are enabled, disabled or checked only when their drop-down opens, from the engine's current
 * state or from whether a host handler is attached at that moment.
 */
using System.Windows.Forms;
using Alvotor.VideoEngine.Component.Forms;
using System;
using Alvotor.VideoEngine.Engine.Support;
using Alvotor.VideoEngine.Component.Forms.Dialogs;
using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.VideoPlayer
{

    /// <summary>
    /// Derives from ContextMenuStrip, so the standard Show overloads display it. All item setup
    /// happens in the constructor. Subclasses can override the protected Notify methods to change
    /// how requests reach the host.
    /// </summary>
    public class EnginePopupMenu : ContextMenuStrip
    {

        /// <summary>
        /// Monitor object behind every lock in the class, so one lock serializes add and remove on
        /// all nine event lists.
        /// </summary>
        private object _eventLocker = new object();

        /// <summary>
        /// Returns the shared lock object and creates a fresh one if the field is null. A C# lock
        /// statement on null throws ArgumentNullException, so callers never lock on null.
        /// </summary>
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new object();

                return _eventLocker;
            }
        }

        /// <summary>
        /// Request for media to open. The handler writes an OpenParameters into playParams, and
        /// null there means nothing is opened. With several handlers attached, the caller sees the
        /// out value from the last one invoked.
        /// </summary>
        public delegate void OpenMediaDelegate(object sender, out OpenParameters playParams);

        /// <summary>
        /// Backing list for OnOpenMedia. The Opened handler in the constructor reads it directly,
        /// so while it is null the Open... item stays greyed out.
        /// </summary>
        protected OpenMediaDelegate _onOpenMedia = null;

        /// <summary>
        /// Custom accessors take EventLocker, so subscriptions made from different threads cannot
        /// overwrite each other's change to the multicast delegate. The other eight events follow
        /// the same add and remove rules.
        /// </summary>
        public event OpenMediaDelegate OnOpenMedia
        {
            add
            {
                lock (EventLocker)
                    _onOpenMedia += value;
            }
            remove
            {
                // Removing null is not ignored: it drops every handler at once, so "OnOpenMedia -=
                // null" empties the list. Any other value removes only the last matching
                // registration, as Delegate.Remove does.
                lock (EventLocker)
                    if (value == null)
                        _onOpenMedia = null;
                    else
                        _onOpenMedia -= value;
            }
        }

        /// <summary>
        /// Copies the handler list under the lock and invokes the copy outside it. Handlers
        /// therefore run without holding EventLocker, and other threads can change subscriptions in
        /// the meantime. The local copy also keeps a concurrent removal from turning the delegate
        /// null between the check and the call.
        /// </summary>
        protected virtual void NotifyOnOpenMedia(out OpenParameters playParams)
        {
            OpenMediaDelegate onOpenMedia;
            lock (EventLocker)
            {
                onOpenMedia = _onOpenMedia;
            }

            // Pre-set to null, so the Open... handler reads "nothing chosen" when no handler is
            // attached.
            playParams = null;
            if (onOpenMedia != null)
                onOpenMedia(this, out playParams);
        }

        /// <summary>
        /// Asks the host to show its controls window. Nothing flows back to the menu.
        /// </summary>
        public delegate void ShowControlsDelegate(object sender);

        protected ShowControlsDelegate _onShowControls = null;

        public event ShowControlsDelegate OnShowControls
        {
            add
            {
                lock (EventLocker)
                    _onShowControls += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onShowControls = null;
                    else
                        _onShowControls -= value;
            }
        }

        /// <summary>
        /// Uses the same snapshot-then-invoke steps as NotifyOnOpenMedia. With no handler attached,
        /// the Controls... click has no effect.
        /// </summary>
        protected virtual void NotifyOnShowControls()
        {
            ShowControlsDelegate onShowControls;
            lock (EventLocker)
            {
                onShowControls = _onShowControls;
            }

            if (onShowControls != null)
                onShowControls(this);
        }

        /// <summary>
        /// apply true means load a bookmark and false means store one. file true means a file and
        /// false means the clipboard. These are the four combinations raised by the Bookmark
        /// submenu items. The menu only checks whether the clipboard holds text; reading and
        /// writing the bookmark is left to the handler.
        /// </summary>
        public delegate void BookmarkActionDelegate(object sender, bool apply, bool file);

        protected BookmarkActionDelegate _onBookmarkAction = null;

        public event BookmarkActionDelegate OnBookmarkAction
        {
            add
            {
                lock (EventLocker)
                    _onBookmarkAction += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onBookmarkAction = null;
                    else
                        _onBookmarkAction -= value;
            }
        }

        /// <summary>
        /// Returns nothing, so the menu cannot tell whether the bookmark action succeeded or
        /// whether any handler ran.
        /// </summary>
        protected virtual void NotifyOnBookmarkAction(bool apply, bool file)
        {
            BookmarkActionDelegate onBookmarkAction;
            lock (EventLocker)
            {
                onBookmarkAction = _onBookmarkAction;
            }

            if (onBookmarkAction != null)
                onBookmarkAction(this, apply, file);
        }

        /// <summary>
        /// value is the current position and max the media length, both as TimeSpan. The handler
        /// sets newValue to the chosen position, or to null to cancel.
        /// </summary>
        public delegate void PosInputRequiredDelegate(object sender, TimeSpan value, TimeSpan max, out TimeSpan? newValue);

        protected PosInputRequiredDelegate _onPosInputRequired = null;

        public event PosInputRequiredDelegate OnPosInputRequired
        {
            add
            {
                lock (EventLocker)
                    _onPosInputRequired += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onPosInputRequired = null;
                    else
                        _onPosInputRequired -= value;
            }
        }

        /// <summary>
        /// Defaults newValue to null when no handler is attached, which the Position Set... click
        /// reads as cancel and so leaves the position alone.
        /// </summary>
        protected virtual void NotifyOnPosInputRequired(TimeSpan value, TimeSpan max, out TimeSpan? newValue)
        {
            PosInputRequiredDelegate onPosInputRequired;
            lock (EventLocker)
            {
                onPosInputRequired = _onPosInputRequired;
            }

            newValue = null;
            if (onPosInputRequired != null)
                onPosInputRequired(this, value, max, out newValue);
        }

        /// <summary>
        /// Shared numeric prompt. mode names the quantity being edited, and min, value and max give
        /// the range and the current value. Callers pass -30 to 120 for Speed and 1 to the engine's
        /// count for Title, Chapter, Audio, Angle and Subpic. A null newValue means cancel.
        /// </summary>
        public delegate void IntInputRequiredDelegate(object sender, InputMode mode, int min, int value, int max, out int? newValue);

        protected IntInputRequiredDelegate _onIntInputRequired = null;

        public event IntInputRequiredDelegate OnIntInputRequired
        {
            add
            {
                lock (EventLocker)
                    _onIntInputRequired += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onIntInputRequired = null;
                    else
                        _onIntInputRequired -= value;
            }
        }

        /// <summary>
        /// newValue starts null, so with no handler attached every Set... item that reaches here
        /// changes nothing. The DropDownOpened handlers normally keep those items disabled in that
        /// case.
        /// </summary>
        protected virtual void NotifyOnIntInputRequired(InputMode mode, int min, int value, int max, out int? newValue)
        {
            IntInputRequiredDelegate onIntInputRequired;
            lock (EventLocker)
            {
                onIntInputRequired = _onIntInputRequired;
            }

            newValue = null;
            if (onIntInputRequired != null)
                onIntInputRequired(this, mode, min, value, max, out newValue);
        }

        /// <summary>
        /// A query, not a command. The handler reports through isFullscreen whether the host is
        /// fullscreen, so the Screen submenu can check the matching item.
        /// </summary>
        public delegate void IsFullscreenDelegate(object sender, out bool isFullscreen);

        protected IsFullscreenDelegate _onIsFullscreen = null;

        public event IsFullscreenDelegate OnIsFullscreen
        {
            add
            {
                lock (EventLocker)
                    _onIsFullscreen += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onIsFullscreen = null;
                    else
                        _onIsFullscreen -= value;
            }
        }

        protected virtual void NotifyOnIsFullscreen(out bool isFullscreen)
        {
            IsFullscreenDelegate onIsFullscreen;
            lock (EventLocker)
            {
                onIsFullscreen = _onIsFullscreen;
            }

            // false is the answer when no handler is attached, which makes the Screen submenu show
            // Windowed as checked.
            isFullscreen = false;
            if (onIsFullscreen != null)
                onIsFullscreen(this, out isFullscreen);
        }

        /// <summary>
        /// Command counterpart of OnIsFullscreen: fullscreen true asks for fullscreen and false for
        /// windowed. The menu does not re-query afterwards; the check marks refresh the next time
        /// Screen opens.
        /// </summary>
        public delegate void SetFullscreenDelegate(object sender, bool fullscreen);

        protected SetFullscreenDelegate _onSetFullscreen = null;

        public event SetFullscreenDelegate OnSetFullscreen
        {
            add
            {
                lock (EventLocker)
                    _onSetFullscreen += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onSetFullscreen = null;
                    else
                        _onSetFullscreen -= value;
            }
        }

        protected virtual void NotifyOnSetFullscreen(bool fullscreen)
        {
            SetFullscreenDelegate onSetFullscreen;
            lock (EventLocker)
            {
                onSetFullscreen = _onSetFullscreen;
            }

            if (onSetFullscreen != null)
                onSetFullscreen(this, fullscreen);
        }

        /// <summary>
        /// Query for whether the host's detail panel, shown in the menu as "Information", is
        /// currently visible.
        /// </summary>
        public delegate void IsDetailVisibleDelegate(object sender, out bool isVisible);

        protected IsDetailVisibleDelegate _onIsDetailVisible = null;

        public event IsDetailVisibleDelegate OnIsDetailVisible
        {
            add
            {
                lock (EventLocker)
                    _onIsDetailVisible += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onIsDetailVisible = null;
                    else
                        _onIsDetailVisible -= value;
            }
        }

        protected virtual void NotifyOnIsDetailVisible(out bool isVisible)
        {
            IsDetailVisibleDelegate onIsDetailVisible;
            lock (EventLocker)
            {
                onIsDetailVisible = _onIsDetailVisible;
            }

            // Defaults to false when no handler is attached, so the Information submenu then shows
            // Hidden as checked.
            isVisible = false;
            if (onIsDetailVisible != null)
                onIsDetailVisible(this, out isVisible);
        }

        /// <summary>
        /// Command counterpart of OnIsDetailVisible. visible true asks the host to show the panel
        /// and false to hide it.
        /// </summary>
        public delegate void SetDetailVisibleDelegate(object sender, bool visible);

        protected SetDetailVisibleDelegate _onSetDetailVisible = null;

        public event SetDetailVisibleDelegate OnSetDetailVisible
        {
            add
            {
                lock (EventLocker)
                    _onSetDetailVisible += value;
            }
            remove
            {
                lock (EventLocker)
                    if (value == null)
                        _onSetDetailVisible = null;
                    else
                        _onSetDetailVisible -= value;
            }
        }

        protected virtual void NotifyOnSetDetailVisible(bool visible)
        {
            SetDetailVisibleDelegate onSetDetailVisible;
            lock (EventLocker)
            {
                onSetDetailVisible = _onSetDetailVisible;
            }

            if (onSetDetailVisible != null)
                onSetDetailVisible(this, visible);
        }

        /// <summary>
        /// One field per menu item. The underscore-separated parts of each name follow the submenu
        /// nesting built in the constructor; for example, puTransport_Speed_Set sits under
        /// puTransport_Speed, which sits under puTransport. The order shown on screen comes from
        /// the AddRange calls, not from the field order.
        /// </summary>
        private ToolStripMenuItem puOpen = new ToolStripMenuItem();
        private ToolStripMenuItem puClose = new ToolStripMenuItem();
        private ToolStripMenuItem puControls = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_Up5 = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_Up1 = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_MuteOn = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_MuteToggle = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_MuteOff = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_Down1 = new ToolStripMenuItem();
        private ToolStripMenuItem puVolume_Down5 = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Play = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Pause = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_PlayPause = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Stop = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_m30X = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_m10X = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_1X = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_10X = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_30X = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_120X = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Speed_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_SkipAhead1Minute = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_SkipBack30Seconds = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_Start = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_10Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_20Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_30Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_40Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_50Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_60Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_70Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_80Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_90Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Position_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_Rewind = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_FastForward = new ToolStripMenuItem();
        private ToolStripMenuItem puTransport_FrameStep = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Up = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Down = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Left = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Right = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Select = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Return = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Navigation_Resume = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu_Title = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu_Root = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu_Chapter = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu_Audio = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu_Angle = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Menu_Subpic = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Bookmark = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Bookmark_Apply = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Bookmark_Save = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Bookmark_ApplyFromClipboard = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Bookmark_SaveToClipboard = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Title = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Title_Prev = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Title_Next = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Title_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Chapter = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Chapter_Prev = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Chapter_Next = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Chapter_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Audio = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Audio_Prev = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Audio_Next = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Audio_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Angle = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Angle_Prev = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Angle_Next = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Angle_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Subpic = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Subpic_Prev = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Subpic_Next = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Subpic_Set = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Subpic_Off = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_Subpic_On = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_ClosedCap = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_ClosedCap_Off = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_ClosedCap_1 = new ToolStripMenuItem();
        private ToolStripMenuItem puAdvanced_ClosedCap_2 = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Detail = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Detail_Visible = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Detail_Hidden = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Screen = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Screen_Full = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Screen_Windowed = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom_Uniform = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom_Fill = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom_UniformToFill = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom_50Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom_100Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Zoom_200Pct = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Logging = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Logging_Off = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Logging_Critical = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Logging_Error = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Logging_Warning = new ToolStripMenuItem();
        private ToolStripMenuItem puMisc_Logging_Information = new ToolStripMenuItem();
        private ToolStripMenuItem puExit = new ToolStripMenuItem();

        /// <summary>
        /// The lambdas below capture engine, so this menu acts on that one panel for its whole
        /// lifetime and cannot be retargeted. Each constructed menu also adds its own MouseClick
        /// handler to the engine, so two menus built for one panel would both respond to a right
        /// click.
        /// </summary>
        public EnginePopupMenu(VideoEnginePanel engine)
        {
            // Fails early because almost every handler below dereferences engine.
            if (engine == null)
                throw new ArgumentNullException("engine");

            // Top-level layout. The separators split the media actions, the playback groups, the
            // miscellaneous group and Exit.
            Items.AddRange(new ToolStripItem[] { puOpen, puClose, puControls, new ToolStripSeparator(), puVolume, puTransport, puAdvanced, new ToolStripSeparator(), puMisc, new ToolStripSeparator(), puExit });

            // Recomputed on every opening, so the enabled state follows both the current handler
            // list and the engine's loaded state. Open needs a host handler and an engine with
            // EngineType.NotSet; Close needs any other EngineType. For example, while media is
            // loaded Open is grey and Close is live.
            Opened += (sender, e) =>
                {
                    puOpen.Enabled = _onOpenMedia != null && engine.EngineType == EngineType.NotSet;
                    puClose.Enabled = engine.EngineType != EngineType.NotSet;
                };

            puOpen.Text = "Open...";
            puOpen.Click += (sender, e) =>
                {
                    OpenParameters playParams;
                    // The host decides what to open. A null result leaves the engine untouched.
                    NotifyOnOpenMedia(out playParams);
                    if (playParams != null)
                    {
                        // Rendering paths are assigned before Source, so whatever the engine does
                        // when Source is set already sees the chosen paths.
                        engine.VideoRenderingPath = playParams.VideoRenderingPath;
                        engine.AudioRenderingPaths = playParams.AudioRenderingPaths;
                        engine.Source = playParams.File;
                    }
                };

            puClose.Text = "Close";
            puClose.Click += (sender, e) =>
                {
                    // Closing is expressed as a transport state change to Disposed rather than a
                    // separate call on the engine.
                    engine.TransportState = TransportState.Disposed;
                };

            puControls.Text = "Controls...";
            puControls.Click += (sender, e) =>
                {
                    NotifyOnShowControls();
                };

            puVolume.Text = "Volume";
            // Volume layout puts the step-ups first, then the three mute choices, then the
            // step-downs.
            puVolume.DropDownItems.AddRange(new ToolStripItem[] { puVolume_Up5, puVolume_Up1, new ToolStripSeparator(), puVolume_MuteOn, puVolume_MuteToggle, puVolume_MuteOff, new ToolStripSeparator(), puVolume_Down1, puVolume_Down5 });

            puVolume_Up5.Text = "Up 5%";
            puVolume_Up5.Click += (sender, e) =>
            {
                // Volume is stepped as a fraction, so 0.05 is five percent: from 0.50, one click
                // gives 0.55. No clamping happens here, so any limit is up to the engine's Volume
                // setter.
                engine.Volume += 0.05;
            };

            puVolume_Up1.Text = "Up 1%";
            puVolume_Up1.Click += (sender, e) =>
            {
                engine.Volume += 0.01;
            };

            puVolume_MuteOn.Text = "Mute On";
            puVolume_MuteOn.Click += (sender, e) =>
            {
                engine.Mute = true;
            };

            puVolume_MuteToggle.Text = "Mute Toggle";
            puVolume_MuteToggle.Click += (sender, e) =>
            {
                // Reads the current flag and writes back its inverse, so repeated clicks alternate
                // between muted and unmuted.
                engine.Mute = !engine.Mute;
            };

            puVolume_MuteOff.Text = "Mute Off";
            puVolume_MuteOff.Click += (sender, e) =>
            {
                engine.Mute = false;
            };

            puVolume_Down1.Text = "Down 1%";
            puVolume_Down1.Click += (sender, e) =>
            {
                // Mirrors the 1% step up: from 0.50, one click gives 0.49, again with no bounds
                // check in the menu.
                engine.Volume -= 0.01;
            };

            puVolume_Down5.Text = "Down 5%";
            puVolume_Down5.Click += (sender, e) =>
            {
                engine.Volume -= 0.05;
            };

            puTransport.Text = "Transport";
            puTransport.DropDownItems.AddRange(new ToolStripItem[] { puTransport_Play, puTransport_Pause, puTransport_PlayPause, puTransport_Stop, new ToolStripSeparator(), puTransport_Speed, puTransport_Position, new ToolStripSeparator(), puTransport_Rewind, puTransport_FastForward, puTransport_FrameStep });

            puTransport_Play.Text = "Play";
            puTransport_Play.Click += (sender, e) =>
            {
                // Sets the target state directly. Moving from the current state to it is up to the
                // engine.
                engine.TransportState = TransportState.Playing;
            };

            puTransport_Pause.Text = "Pause";
            puTransport_Pause.Click += (sender, e) =>
            {
                engine.TransportState = TransportState.Paused;
            };

            puTransport_PlayPause.Text = "Play / Pause";
            puTransport_PlayPause.Click += (sender, e) =>
            {
                // Toggles only between Playing and Paused. In any other state, such as Stopped,
                // the click has no effect and Play must be used instead.
                switch (engine.TransportState)
                {
                    case TransportState.Playing:
                        engine.TransportState = TransportState.Paused;
                        break;
                    case TransportState.Paused:
                        engine.TransportState = TransportState.Playing;
                        break;
                }
            };

            puTransport_Stop.Text = "Stop";
            puTransport_Stop.Click += (sender, e) =>
            {
                // Stop keeps media loaded, unlike Close, which requests TransportState.Disposed.
                engine.TransportState = TransportState.Stopped;
            };

            puTransport_Speed.Text = "Speed";
            puTransport_Speed.DropDownItems.AddRange(new ToolStripItem[] { puTransport_Speed_m30X, puTransport_Speed_m10X, new ToolStripSeparator(), puTransport_Speed_1X, new ToolStripSeparator(), puTransport_Speed_10X, puTransport_Speed_30X, puTransport_Speed_120X, new ToolStripSeparator(), puTransport_Speed_Set });
            // Set... is live only while a numeric-input handler is attached, checked each time the
            // Speed submenu opens.
            puTransport_Speed.DropDownOpened += (sender, e) =>
                {
                    puTransport_Speed_Set.Enabled = _onIntInputRequired != null;
                };

            puTransport_Speed_m30X.Text = "-30X";
            puTransport_Speed_m30X.Click += (sender, e) =>
            {
                // Negative presets pass a negative Speed value straight to the engine; how that
                // value is honoured is up to the engine.
                engine.Speed = -30;
            };

            puTransport_Speed_m10X.Text = "-10X";
            puTransport_Speed_m10X.Click += (sender, e) =>
            {
                engine.Speed = -10;
            };

            puTransport_Speed_1X.Text = "1X";
            puTransport_Speed_1X.Click += (sender, e) =>
            {
                engine.Speed = 1;
            };

            puTransport_Speed_10X.Text = "10X";
            puTransport_Speed_10X.Click += (sender, e) =>
            {
                engine.Speed = 10;
            };

            puTransport_Speed_30X.Text = "30X";
            puTransport_Speed_30X.Click += (sender, e) =>
            {
                engine.Speed = 30;
            };

            puTransport_Speed_120X.Text = "120X";
            puTransport_Speed_120X.Click += (sender, e) =>
            {
                engine.Speed = 120;
            };

            puTransport_Speed_Set.Text = "Set...";
            puTransport_Speed_Set.Click += (sender, e) =>
                {
                    int? newValue;
                    // The current speed is truncated toward zero for the prompt, so 1.5 shows as 1
                    // and -2.7 as -2. The reply is an int converted back to double, so this prompt
                    // can only set whole-number speeds within the -30 to 120 range it announces.
                    NotifyOnIntInputRequired(InputMode.Speed, -30, (int)engine.Speed, 120, out newValue);
                    if (newValue != null)
                        engine.Speed = (double)newValue.Value;
                };

            puTransport_Position.Text = "Position";
            // Position layout puts the relative skips first, then the absolute jumps from Start to
            // 90%, then Set....
            puTransport_Position.DropDownItems.AddRange(new ToolStripItem[] { puTransport_Position_SkipAhead1Minute, puTransport_Position_SkipBack30Seconds, new ToolStripSeparator(), puTransport_Position_Start, puTransport_Position_10Pct, puTransport_Position_20Pct, puTransport_Position_30Pct, puTransport_Position_40Pct, puTransport_Position_50Pct, puTransport_Position_60Pct, puTransport_Position_70Pct, puTransport_Position_80Pct, puTransport_Position_90Pct, new ToolStripSeparator(), puTransport_Position_Set });
            // Set... depends on the TimeSpan input handler, not on the int one used by the other
            // Set... items.
            puTransport_Position.DropDownOpened += (sender, e) =>
                {
                    puTransport_Position_Set.Enabled = _onPosInputRequired != null;
                };

            puTransport_Position_SkipAhead1Minute.Text = "Skip ahead 1 minute";
            puTransport_Position_SkipAhead1Minute.Click += (sender, e) =>
            {
                // Reads and then writes PositionAsTimeSpan; at 00:02:10 the new position is
                // 00:03:10. Nothing here limits the result to the duration.
                engine.PositionAsTimeSpan = engine.PositionAsTimeSpan.Add(TimeSpan.FromMinutes(1));
            };

            puTransport_Position_SkipBack30Seconds.Text = "Skip back 30 seconds";
            puTransport_Position_SkipBack30Seconds.Click += (sender, e) =>
            {
                // At 00:00:10 this yields a negative TimeSpan of -00:00:20, which is passed to the
                // engine without clamping.
                engine.PositionAsTimeSpan = engine.PositionAsTimeSpan.Subtract(TimeSpan.FromSeconds(30));
            };

            puTransport_Position_Start.Text = "Start";
            puTransport_Position_Start.Click += (sender, e) =>
            {
                // Start uses the raw Position value 0 rather than a TimeSpan.
                engine.Position = 0;
            };

            puTransport_Position_10Pct.Text = "10%";
            puTransport_Position_10Pct.Click += (sender, e) =>
            {
                // The product is truncated toward zero by the cast to long. For a Duration of
                // 1,000,005 units, 10% gives 100,000. The remaining percentage items work the same
                // way with their own factor.
                engine.Position = (long)(engine.Duration * 0.1);
            };

            puTransport_Position_20Pct.Text = "20%";
            puTransport_Position_20Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.2);
            };

            puTransport_Position_30Pct.Text = "30%";
            puTransport_Position_30Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.3);
            };

            puTransport_Position_40Pct.Text = "40%";
            puTransport_Position_40Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.4);
            };

            puTransport_Position_50Pct.Text = "50%";
            puTransport_Position_50Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.5);
            };

            puTransport_Position_60Pct.Text = "60%";
            puTransport_Position_60Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.6);
            };

            puTransport_Position_70Pct.Text = "70%";
            puTransport_Position_70Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.7);
            };

            puTransport_Position_80Pct.Text = "80%";
            puTransport_Position_80Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.8);
            };

            puTransport_Position_90Pct.Text = "90%";
            puTransport_Position_90Pct.Click += (sender, e) =>
            {
                engine.Position = (long)(engine.Duration * 0.9);
            };

            puTransport_Position_Set.Text = "Set...";
            puTransport_Position_Set.Click += (sender, e) =>
            {
                TimeSpan? newValue;
                // Offers the current position and the full length as the prompt's starting value
                // and upper bound. A null reply keeps the position unchanged.
                NotifyOnPosInputRequired(engine.PositionAsTimeSpan, engine.DurationAsTimeSpan, out newValue);
                if (newValue != null)
                    engine.PositionAsTimeSpan = newValue.Value;
            };

            puTransport_Rewind.Text = "Rewind";
            puTransport_Rewind.Click += (sender, e) =>
            {
                // Rewind, Fast Forward and Frame Step are single calls whose behaviour lives
                // entirely in the engine.
                engine.Rewind();
            };

            puTransport_FastForward.Text = "Fast Forward";
            puTransport_FastForward.Click += (sender, e) =>
            {
                engine.FastForward();
            };

            puTransport_FrameStep.Text = "Frame Step";
            puTransport_FrameStep.Click += (sender, e) =>
            {
                engine.FrameStep();
            };

            puAdvanced.Text = "Advanced";
            // The Advanced submenu groups on-screen navigation and menus, bookmarks, and the
            // per-stream selectors for title, chapter, audio, angle, subpicture and closed
            // captions.
            puAdvanced.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Navigation, puAdvanced_Menu, new ToolStripSeparator(), puAdvanced_Bookmark, new ToolStripSeparator(), puAdvanced_Title, puAdvanced_Chapter, puAdvanced_Audio, puAdvanced_Angle, puAdvanced_Subpic, puAdvanced_ClosedCap });

            puAdvanced_Navigation.Text = "Navigation";
            // Navigation layout puts the four directions first, then Select, then Return and
            // Resume.
            puAdvanced_Navigation.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Navigation_Up, puAdvanced_Navigation_Down, puAdvanced_Navigation_Left, puAdvanced_Navigation_Right, new ToolStripSeparator(), puAdvanced_Navigation_Select, new ToolStripSeparator(), puAdvanced_Navigation_Return, puAdvanced_Navigation_Resume });

            puAdvanced_Navigation_Up.Text = "Up";
            puAdvanced_Navigation_Up.Click += (sender, e) =>
                {
                    // Each direction item forwards a CursorAction to the engine's CursorMove.
                    engine.CursorMove(CursorAction.Up);
                };

            puAdvanced_Navigation_Down.Text = "Down";
            puAdvanced_Navigation_Down.Click += (sender, e) =>
                {
                    engine.CursorMove(CursorAction.Down);
                };

            puAdvanced_Navigation_Left.Text = "Left";
            puAdvanced_Navigation_Left.Click += (sender, e) =>
                {
                    engine.CursorMove(CursorAction.Left);
                };

            puAdvanced_Navigation_Right.Text = "Right";
            puAdvanced_Navigation_Right.Click += (sender, e) =>
                {
                    engine.CursorMove(CursorAction.Right);
                };

            puAdvanced_Navigation_Select.Text = "Select (Enter)";
            puAdvanced_Navigation_Select.Click += (sender, e) =>
                {
                    engine.CursorMove(CursorAction.Select);
                };

            puAdvanced_Navigation_Return.Text = "Return (Back)";
            puAdvanced_Navigation_Return.Click += (sender, e) =>
                {
                    // The "Return (Back)" item maps to CursorAction.Back.
                    engine.CursorMove(CursorAction.Back);
                };

            puAdvanced_Navigation_Resume.Text = "Resume (Cancel)";
            puAdvanced_Navigation_Resume.Click += (sender, e) =>
                {
                    // Unlike its neighbours, Resume goes through engine.Menu with
                    // MenuAction.TopMenu instead of CursorMove.
                    engine.Menu(MenuAction.TopMenu);
                };

            puAdvanced_Menu.Text = "Menu";
            // Each Menu item asks the engine to show one menu, chosen by its MenuAction.
            puAdvanced_Menu.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Menu_Title, puAdvanced_Menu_Root, new ToolStripSeparator(), puAdvanced_Menu_Chapter, puAdvanced_Menu_Audio, puAdvanced_Menu_Angle, puAdvanced_Menu_Subpic });

            puAdvanced_Menu_Title.Text = "Title";
            puAdvanced_Menu_Title.Click += (sender, e) =>
                {
                    engine.Menu(MenuAction.Title);
                };

            puAdvanced_Menu_Root.Text = "Root";
            puAdvanced_Menu_Root.Click += (sender, e) =>
                {
                    engine.Menu(MenuAction.Root);
                };

            puAdvanced_Menu_Chapter.Text = "Chapter";
            puAdvanced_Menu_Chapter.Click += (sender, e) =>
                {
                    engine.Menu(MenuAction.Chapter);
                };

            puAdvanced_Menu_Audio.Text = "Audio";
            puAdvanced_Menu_Audio.Click += (sender, e) =>
                {
                    engine.Menu(MenuAction.Audio);
                };

            puAdvanced_Menu_Angle.Text = "Angle";
            puAdvanced_Menu_Angle.Click += (sender, e) =>
                {
                    engine.Menu(MenuAction.Angle);
                };

            puAdvanced_Menu_Subpic.Text = "Subpicture";
            puAdvanced_Menu_Subpic.Click += (sender, e) =>
                {
                    engine.Menu(MenuAction.Subpic);
                };

            puAdvanced_Bookmark.Text = "Bookmark";
            puAdvanced_Bookmark.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Bookmark_Apply, puAdvanced_Bookmark_Save, new ToolStripSeparator(), puAdvanced_Bookmark_ApplyFromClipboard, puAdvanced_Bookmark_SaveToClipboard });
            // Apply from Clipboard is enabled only when the clipboard holds plain text at the
            // moment the submenu opens. The file-based items and Save to Clipboard stay enabled
            // whether or not a handler is attached.
            puAdvanced_Bookmark.DropDownOpened += (sender, e) =>
                {
                    puAdvanced_Bookmark_ApplyFromClipboard.Enabled = Clipboard.ContainsText(TextDataFormat.Text);
                };

            puAdvanced_Bookmark_Apply.Text = "Apply...";
            puAdvanced_Bookmark_Apply.Click += (sender, e) =>
                {
                    // The first argument chooses apply and the second chooses file, so this item
                    // is the apply-from-file case.
                    NotifyOnBookmarkAction(true, true);
                };

            puAdvanced_Bookmark_Save.Text = "Save...";
            puAdvanced_Bookmark_Save.Click += (sender, e) =>
                {
                    // The save-to-file case, which raises apply false and file true.
                    NotifyOnBookmarkAction(false, true);
                };

            puAdvanced_Bookmark_ApplyFromClipboard.Text = "Apply from Clipboard";
            puAdvanced_Bookmark_ApplyFromClipboard.Click += (sender, e) =>
                {
                    // The apply-from-clipboard case, which raises apply true and file false.
                    NotifyOnBookmarkAction(true, false);
                };

            puAdvanced_Bookmark_SaveToClipboard.Text = "Save to Clipboard";
            puAdvanced_Bookmark_SaveToClipboard.Click += (sender, e) =>
                {
                    // The save-to-clipboard case, which raises apply false and file false.
                    NotifyOnBookmarkAction(false, false);
                };

            puAdvanced_Title.Text = "Title";
            puAdvanced_Title.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Title_Prev, puAdvanced_Title_Next, new ToolStripSeparator(), puAdvanced_Title_Set });
            // This and the matching handlers for Chapter, Audio and Angle gate Set... on the int
            // input handler each time their submenu opens.
            puAdvanced_Title.DropDownOpened += (sender, e) =>
                {
                    puAdvanced_Title_Set.Enabled = _onIntInputRequired != null;
                };

            puAdvanced_Title_Prev.Text = "Prev";
            puAdvanced_Title_Prev.Click += (sender, e) =>
            {
                // Steps the Title property directly. Nothing here stops it going below 1, so from
                // title 1 the engine is handed 0.
                engine.Title--;
            };

            puAdvanced_Title_Next.Text = "Next";
            puAdvanced_Title_Next.Click += (sender, e) =>
            {
                engine.Title++;
            };

            puAdvanced_Title_Set.Text = "Set...";
            puAdvanced_Title_Set.Click += (sender, e) =>
                {
                    int? newValue;
                    // Prompts in the range 1 to TitleCount, starting from the current title. A
                    // null reply leaves the title as it is.
                    NotifyOnIntInputRequired(InputMode.Title, 1, engine.Title, engine.TitleCount, out newValue);
                    if (newValue != null)
                        engine.Title = newValue.Value;
                };

            puAdvanced_Chapter.Text = "Chapter";
            puAdvanced_Chapter.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Chapter_Prev, puAdvanced_Chapter_Next, new ToolStripSeparator(), puAdvanced_Chapter_Set });
            puAdvanced_Chapter.DropDownOpened += (sender, e) =>
            {
                puAdvanced_Chapter_Set.Enabled = _onIntInputRequired != null;
            };

            puAdvanced_Chapter_Prev.Text = "Prev";
            puAdvanced_Chapter_Prev.Click += (sender, e) =>
            {
                // Chapter stepping goes through engine methods rather than property arithmetic,
                // unlike Title and Angle.
                engine.ChapterPrev();
            };

            puAdvanced_Chapter_Next.Text = "Next";
            puAdvanced_Chapter_Next.Click += (sender, e) =>
            {
                engine.ChapterNext();
            };

            puAdvanced_Chapter_Set.Text = "Set...";
            puAdvanced_Chapter_Set.Click += (sender, e) =>
            {
                int? newValue;
                // Prompts in the range 1 to ChapterCount, starting from the current chapter. Only
                // a non-null reply is written back.
                NotifyOnIntInputRequired(InputMode.Chapter, 1, engine.Chapter, engine.ChapterCount, out newValue);
                if (newValue != null)
                    engine.Chapter = newValue.Value;
            };

            puAdvanced_Audio.Text = "Audio";
            puAdvanced_Audio.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Audio_Prev, puAdvanced_Audio_Next, new ToolStripSeparator(), puAdvanced_Audio_Set });
            puAdvanced_Audio.DropDownOpened += (sender, e) =>
                {
                    puAdvanced_Audio_Set.Enabled = _onIntInputRequired != null;
                };

            puAdvanced_Audio_Prev.Text = "Prev";
            puAdvanced_Audio_Prev.Click += (sender, e) =>
            {
                // Audio stream stepping is delegated to engine methods.
                engine.AudioPrev();
            };

            puAdvanced_Audio_Next.Text = "Next";
            puAdvanced_Audio_Next.Click += (sender, e) =>
            {
                engine.AudioNext();
            };

            puAdvanced_Audio_Set.Text = "Set...";
            puAdvanced_Audio_Set.Click += (sender, e) =>
                {
                    int? newValue;
                    // Prompts in the range 1 to AudioCount, starting from the current audio
                    // stream. Only a non-null reply is written back.
                    NotifyOnIntInputRequired(InputMode.Audio, 1, engine.Audio, engine.AudioCount, out newValue);
                    if (newValue != null)
                        engine.Audio = newValue.Value;
                };

            puAdvanced_Angle.Text = "Angle";
            puAdvanced_Angle.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Angle_Prev, puAdvanced_Angle_Next, new ToolStripSeparator(), puAdvanced_Angle_Set });
            puAdvanced_Angle.DropDownOpened += (sender, e) =>
                {
                    puAdvanced_Angle_Set.Enabled = _onIntInputRequired != null;
                };

            puAdvanced_Angle_Prev.Text = "Prev";
            puAdvanced_Angle_Prev.Click += (sender, e) =>
            {
                // Like Title, Angle is stepped by property arithmetic with no bounds check in the
                // menu.
                engine.Angle--;
            };

            puAdvanced_Angle_Next.Text = "Next";
            puAdvanced_Angle_Next.Click += (sender, e) =>
            {
                engine.Angle++;
            };

            puAdvanced_Angle_Set.Text = "Set...";
            puAdvanced_Angle_Set.Click += (sender, e) =>
                {
                    int? newValue;
                    // Prompts in the range 1 to AngleCount, starting from the current angle. Only
                    // a non-null reply is written back.
                    NotifyOnIntInputRequired(InputMode.Angle, 1, engine.Angle, engine.AngleCount, out newValue);
                    if (newValue != null)
                        engine.Angle = newValue.Value;
                };

            puAdvanced_Subpic.Text = "Subpicture";
            puAdvanced_Subpic.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_Subpic_Prev, puAdvanced_Subpic_Next, new ToolStripSeparator(), puAdvanced_Subpic_Set, new ToolStripSeparator(), puAdvanced_Subpic_On, puAdvanced_Subpic_Off });
            // Refreshes the On and Off check marks from engine.SubpicVisible on every opening, so
            // exactly one of them is checked.
            puAdvanced_Subpic.DropDownOpened += (sender, e) =>
                {
                    puAdvanced_Subpic_Set.Enabled = _onIntInputRequired != null;
                    puAdvanced_Subpic_On.Checked = engine.SubpicVisible;
                    puAdvanced_Subpic_Off.Checked = !engine.SubpicVisible;
                };

            puAdvanced_Subpic_Prev.Text = "Prev";
            puAdvanced_Subpic_Prev.Click += (sender, e) =>
            {
                // Subpicture stepping is delegated to engine methods, as Chapter and Audio are.
                engine.SubpicPrev();
            };

            puAdvanced_Subpic_Next.Text = "Next";
            puAdvanced_Subpic_Next.Click += (sender, e) =>
            {
                engine.SubpicNext();
            };

            puAdvanced_Subpic_Set.Text = "Set...";
            puAdvanced_Subpic_Set.Click += (sender, e) =>
                {
                    int? newValue;
                    // Prompts in the range 1 to SubpicCount, starting from the current subpicture.
                    // Selecting a stream this way does not change SubpicVisible.
                    NotifyOnIntInputRequired(InputMode.Subpic, 1, engine.Subpic, engine.SubpicCount, out newValue);
                    if (newValue != null)
                        engine.Subpic = newValue.Value;
                };

            puAdvanced_Subpic_On.Text = "On";
            puAdvanced_Subpic_On.Click += (sender, e) =>
            {
                // Only toggles visibility; which subpicture stream is selected stays unchanged.
                engine.SubpicVisible = true;
            };

            puAdvanced_Subpic_Off.Text = "Off";
            puAdvanced_Subpic_Off.Click += (sender, e) =>
            {
                engine.SubpicVisible = false;
            };

            puAdvanced_ClosedCap.Text = "Closed Caption";
            puAdvanced_ClosedCap.DropDownItems.AddRange(new ToolStripItem[] { puAdvanced_ClosedCap_Off, new ToolStripSeparator(), puAdvanced_ClosedCap_1, puAdvanced_ClosedCap_2 });
            // Each item is checked only on an exact match, so a ClosedCap value other than these
            // three leaves none of them checked.
            puAdvanced_ClosedCap.DropDownOpened += (sender, e) =>
            {
                puAdvanced_ClosedCap_Off.Checked = engine.ClosedCap == ClosedCaption.NotSet;
                puAdvanced_ClosedCap_1.Checked = engine.ClosedCap == ClosedCaption.Caption1;
                puAdvanced_ClosedCap_2.Checked = engine.ClosedCap == ClosedCaption.Caption2;
            };


            puAdvanced_ClosedCap_Off.Text = "Off";
            puAdvanced_ClosedCap_Off.Click += (sender, e) =>
            {
                // Off is represented by ClosedCaption.NotSet.
                engine.ClosedCap = ClosedCaption.NotSet;
            };

            puAdvanced_ClosedCap_1.Text = "Caption 1";
            puAdvanced_ClosedCap_1.Click += (sender, e) =>
            {
                engine.ClosedCap = ClosedCaption.Caption1;
            };

            puAdvanced_ClosedCap_2.Text = "Caption 2";
            puAdvanced_ClosedCap_2.Click += (sender, e) =>
            {
                engine.ClosedCap = ClosedCaption.Caption2;
            };

            puMisc.Text = "Misc";
            // The Misc submenu holds the information panel, screen mode, zoom and logging choices.
            puMisc.DropDownItems.AddRange(new ToolStripItem[] { puMisc_Detail, puMisc_Screen, puMisc_Zoom, new ToolStripSeparator(), puMisc_Logging });

            puMisc_Detail.Text = "Information";
            puMisc_Detail.DropDownItems.AddRange(new ToolStripItem[] { puMisc_Detail_Visible, puMisc_Detail_Hidden });
            // Asks the host on every opening whether the detail panel is visible. The local starts
            // at false, and NotifyOnIsDetailVisible also falls back to false when no handler is
            // attached.
            puMisc_Detail.DropDownOpened += (sender, e) =>
                {
                    bool isVisible = false;
                    NotifyOnIsDetailVisible(out isVisible);
                    puMisc_Detail_Visible.Checked = isVisible;
                    puMisc_Detail_Hidden.Checked = !isVisible;
                };

            puMisc_Detail_Visible.Text = "Visible";
            puMisc_Detail_Visible.Click += (sender, e) =>
                {
                    // Visible and Hidden only raise the request; the check marks are recomputed
                    // the next time the submenu opens.
                    NotifyOnSetDetailVisible(true);
                };

            puMisc_Detail_Hidden.Text = "Hidden";
            puMisc_Detail_Hidden.Click += (sender, e) =>
                {
                    NotifyOnSetDetailVisible(false);
                };

            puMisc_Screen.Text = "Screen";
            puMisc_Screen.DropDownItems.AddRange(new ToolStripItem[] { puMisc_Screen_Full, puMisc_Screen_Windowed });
            // Same query-on-open pattern as the Information submenu, driven by the IsFullscreen
            // event.
            puMisc_Screen.DropDownOpened += (sender, e) =>
                {
                    bool isFullscreen = false;
                    NotifyOnIsFullscreen(out isFullscreen);
                    puMisc_Screen_Full.Checked = isFullscreen;
                    puMisc_Screen_Windowed.Checked = !isFullscreen;
                };

            puMisc_Screen_Full.Text = "Fullscreen";
            puMisc_Screen_Full.Click += (sender, e) =>
            {
                // Fullscreen and Windowed only raise the request; the check marks are recomputed
                // the next time the submenu opens.
                NotifyOnSetFullscreen(true);
            };

            puMisc_Screen_Windowed.Text = "Windowed";
            puMisc_Screen_Windowed.Click += (sender, e) =>
            {
                NotifyOnSetFullscreen(false);
            };

            puMisc_Zoom.Text = "Zoom";
            puMisc_Zoom.DropDownItems.AddRange(new ToolStripItem[] { puMisc_Zoom_Uniform, puMisc_Zoom_Fill, puMisc_Zoom_UniformToFill, new ToolStripSeparator(), puMisc_Zoom_50Pct, puMisc_Zoom_100Pct, puMisc_Zoom_200Pct });
            // Attached to the Misc drop-down rather than the Zoom one, so the stretch check marks
            // refresh when Misc opens, which always precedes opening Zoom. The percentage items
            // get no check marks.
            puMisc.DropDownOpened += (sender, e) =>
                {
                    puMisc_Zoom_Uniform.Checked = engine.Stretch == StretchMode.Uniform;
                    puMisc_Zoom_Fill.Checked = engine.Stretch == StretchMode.Fill;
                    puMisc_Zoom_UniformToFill.Checked = engine.Stretch == StretchMode.UniformToFill;
                };

            puMisc_Zoom_Uniform.Text = "Uniform (Best Fit)";
            puMisc_Zoom_Uniform.Click += (sender, e) =>
                {
                    engine.Stretch = StretchMode.Uniform;
                };

            puMisc_Zoom_Fill.Text = "Fill (Stretch)";
            puMisc_Zoom_Fill.Click += (sender, e) =>
                {
                    engine.Stretch = StretchMode.Fill;
                };

            puMisc_Zoom_UniformToFill.Text = "Uniform To Fill (Zoom)";
            puMisc_Zoom_UniformToFill.Click += (sender, e) =>
                {
                    // Choosing Uniform To Fill also resets Scale to 1, so an earlier 50% or 200%
                    // does not carry over.
                    engine.Stretch = StretchMode.UniformToFill;
                    engine.Scale = 1;
                };

            puMisc_Zoom_50Pct.Text = "50%";
            puMisc_Zoom_50Pct.Click += (sender, e) =>
                {
                    // The percentage items change only Scale and leave the current Stretch mode as
                    // it is.
                    engine.Scale = 0.5;
                };

            puMisc_Zoom_100Pct.Text = "100%";
            puMisc_Zoom_100Pct.Click += (sender, e) =>
                {
                    engine.Scale = 1;
                };

            puMisc_Zoom_200Pct.Text = "200%";
            puMisc_Zoom_200Pct.Click += (sender, e) =>
                {
                    engine.Scale = 2;
                };

            puMisc_Logging.Text = "Logging";
            puMisc_Logging.DropDownItems.AddRange(new ToolStripItem[] { puMisc_Logging_Off, new ToolStripSeparator(), puMisc_Logging_Critical, puMisc_Logging_Error, puMisc_Logging_Warning, puMisc_Logging_Information });
            // Logging state combines the global Logger switch with the engine's own filter. Off is
            // checked whenever logging is disabled. A level is checked only when logging is
            // enabled and the filter equals that level.
            puMisc_Logging.DropDownOpened += (sender, e) =>
            {
                puMisc_Logging_Off.Checked = !Logger.GetInstance().Enabled;
                puMisc_Logging_Critical.Checked = Logger.GetInstance().Enabled && engine.LogFilter == LogLevel.Critical;
                puMisc_Logging_Error.Checked = Logger.GetInstance().Enabled && engine.LogFilter == LogLevel.Error;
                puMisc_Logging_Warning.Checked = Logger.GetInstance().Enabled && engine.LogFilter == LogLevel.Warning;
                puMisc_Logging_Information.Checked = Logger.GetInstance().Enabled && engine.LogFilter == LogLevel.Information;
            };

            puMisc_Logging_Off.Text = "Off";
            puMisc_Logging_Off.Click += (sender, e) =>
                {
                    // Turns off the process-wide logger but leaves engine.LogFilter unchanged.
                    // Every level item sets both values again when chosen.
                    Logger.GetInstance().Enabled = false;
                };

            puMisc_Logging_Critical.Text = "Critical";
            puMisc_Logging_Critical.Click += (sender, e) =>
                {
                    // Both values are set, because a filter on its own is not shown as selected
                    // while the logger stays disabled.
                    Logger.GetInstance().Enabled = true;
                    engine.LogFilter = LogLevel.Critical;
                };

            // ToolStrip text treats a single ampersand as a mnemonic marker, so "&&" is how one
            // literal "&" is displayed.
            puMisc_Logging_Error.Text = "Critical && Error";
            puMisc_Logging_Error.Click += (sender, e) =>
                {
                    Logger.GetInstance().Enabled = true;
                    engine.LogFilter = LogLevel.Error;
                };

            puMisc_Logging_Warning.Text = "Critical, Error && Warning";
            puMisc_Logging_Warning.Click += (sender, e) =>
                {
                    Logger.GetInstance().Enabled = true;
                    engine.LogFilter = LogLevel.Warning;
                };

            // LogLevel.Information is presented as "All", since the labels describe which levels
            // pass the filter.
            puMisc_Logging_Information.Text = "All";
            puMisc_Logging_Information.Click += (sender, e) =>
                {
                    Logger.GetInstance().Enabled = true;
                    engine.LogFilter = LogLevel.Information;
                };

            puExit.Text = "Exit";
            puExit.Click += (sender, e) =>
                {
                    // Application.Exit closes the application's message loops and forms; it does
                    // not go through any host event.
                    Application.Exit();
                };

            // The menu is opened by this handler rather than by assigning ContextMenuStrip, so
            // only right clicks on the engine panel itself show it.
            engine.MouseClick += (sender, e) =>
                {
                    // The coordinates from MouseEventArgs are relative to the engine control,
                    // which is the control passed to Show, so the menu appears at the pointer.
                    if (e.Button == MouseButtons.Right)
                        Show(engine, e.X, e.Y);
                };
        }

    }
}
