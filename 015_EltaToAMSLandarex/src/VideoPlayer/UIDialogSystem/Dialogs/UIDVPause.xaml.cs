/*
 * Builds and runs the video player's pause dialog. It shows details and cover art for one program
 * of the playing medium, a list of the medium's programs, and six buttons: resume, bookmarks, disc
 * menu, chapters, zoom and more functions. The constructor wires every element: it places it in
 * the grid, registers it with the focus manager, links its arrow-key peers and sets the hint text
 * shown when it gains focus. Changing the list selection calls SelectedProgram, which redraws the
 * details through DisplayProgram. Buttons close the dialog through the helper, most with a
 * Parameters object naming the chosen Action, either at once or after a sub-dialog opened through
 * the manager closes successfully.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Alvotor.Logging;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;

using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.Scroller;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

#endregion

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs
{
  //----------------------------------------

  public partial class UIDVPause : UserControl, IUIDialog
  {
    #region Private Members

    /// <summary>
    /// Created in the constructor right after InitializeComponent and exposed as Helper; every
    /// close of this dialog goes through it, with a success flag and result data.
    /// </summary>
    private UIDialogHelper _helper = null;

    /// <summary>
    /// Holds the list and the buttons as ConfigureList and ConfigureButton add them, and tracks
    /// which one has focus; the scroller is never added, so it only receives input forwarded by
    /// PerformAction.
    /// </summary>
    private UIDFocusManager _focusMgr = new UIDFocusManager();

    //------------------------------

    private UIDialogManager _manager = null;

    //------------------------------

    private FrmMain _core = null;

    #endregion

    #region Parameters

    //----------------------------------------

    public class Parameters
        {
        #region Public Properties
        /// <summary>
        /// Set only by the constructor that takes a Guid; otherwise it stays Guid.Empty.
        /// </summary>
        public Guid CurrentProgramGuid
            {
            get { return _currentProgramGuid; }
            private set { _currentProgramGuid = value; }
            }

        /// <summary>
        /// Every constructor sets this; it names the request the dialog's owner receives on close.
        /// </summary>
        public Action Action
            {
            get { return _action; }
            private set { _action = value; }
            }

        /// <summary>
        /// Filled only by the (Action, int) constructor, which the Chapter handler uses for the
        /// chosen chapter; stays 0 otherwise.
        /// </summary>
        public int Index
            {
            get { return _index; }
            private set { _index = value; }
            }

        /// <summary>
        /// Filled only by the (Action, object) constructor, which the Bookmarks handler uses to
        /// pass on the bookmark dialog's result; null otherwise.
        /// </summary>
        public object Data
            {
            get { return _data; }
            private set { _data = value; }
            }
        #endregion

        #region Private Members
        private Guid _currentProgramGuid = Guid.Empty;

        private Action _action;

        private int _index;

        private object _data;
        #endregion

        #region Constructors
        /// <summary>
        /// Each constructor sets Action plus at most one payload, e.g. new
        /// Parameters(Action.Chapter, 5) leaves Data null and CurrentProgramGuid at Guid.Empty; the
        /// private setters keep the object unchanged afterwards.
        /// </summary>
        public Parameters(Action action)
            {
            Action = action;
            }

        public Parameters(Action action, int index)
            {
            Action = action;
            Index = index;
            }

        public Parameters(Action action, object data)
            {
            Action = action;
            Data = data;
            }

        public Parameters(Action action, Guid currentProgramGuid)
            {
            Action = action;
            CurrentProgramGuid = currentProgramGuid;
            }
        #endregion
        }

    //----------------------------------------

    public enum Action
        {
        /// <summary>
        /// Resume closes with None; the other handlers in this class create Bookmark, Menu, Chapter
        /// and ZoomCycle.
        /// </summary>
        None,
        Bookmark,
        Menu,
        Chapter,
        Audio,
        Subpic,
        ToggleDetail,
        ZoomCycle,
        ZoomSave
        }

    #endregion

    #region Constructors
    /// <summary>
    /// Throws ArgumentNullException for a null manager or core; a null envelope is allowed and
    /// leaves the program list empty and Bookmarks disabled. The chapter, audio, subpicture and
    /// media-attribute arguments are captured by the click handlers, so sub-dialogs see the values
    /// from when the pause dialog was built.
    /// </summary>
    public UIDVPause(UIDialogManager manager, FrmMain core, VMediumEnvelope vmediumEnvelope, bool hasMenu, int currentChapter, int chapterCount, int currentAudio, int currentSubpic, MediaAttributes mediaAttributes)
        : base()
        {
        InitializeComponent();

        _helper = new UIDialogHelper(this);

        //--------------------------

        // manager

        if (manager == null)
            {
            throw new ArgumentNullException("manager");
            }

        // Manager and Core are assigned before DisplayProgram below, which reads Manager.Core for
        // the release-date format and Core for cover art.
        Manager = manager;

        // core

        if (core == null)
            {
            throw new ArgumentNullException("core");
            }

        Core = core;

        //--------------------------

        // programs

        if (vmediumEnvelope != null)
            {
            // Shows the envelope's primary program before the list exists; the later
            // SelectedProgram call replaces it only when the list has a valid selection.
            DisplayProgram(vmediumEnvelope.PrimaryVProgram);

            foreach (VProgram vp in vmediumEnvelope.Programs)
                {
                // _programs is field-initialized, so it exists here even though it is declared
                // after the constructor; the list built below wraps this same collection.
                _programs.Add(vp);
                }
            }

        // init structure

        // scroller

        _scrollDescription.Name = "scrollDescription";

        // If the glyph resources cannot be loaded, the images keep no source and the dialog still
        // opens.
        try
            {
            imageCanScrollUp.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_GLYPH_SCROLL_UP_AVAILABLE));
            imageCanScrollDown.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_GLYPH_SCROLL_DOWN_AVAILABLE));
            }
        catch
            {
            }

        ConfigureScroller(_scrollDescription, 0, 0, "", true);
        // Hidden rather than Collapsed keeps the glyphs' layout space, so the description does not
        // shift when scrolling becomes possible or impossible.
        _scrollDescription.OnCanScroll += (sender, canScroll, canScrollUp, canScrollDown) =>
            {
            if (canScrollUp)
                {
                imageCanScrollUp.Visibility = Visibility.Visible;
                }
            else
                {
                imageCanScrollUp.Visibility = Visibility.Hidden;
                }

            if (canScrollDown)
                {
                imageCanScrollDown.Visibility = Visibility.Visible;
                }
            else
                {
                imageCanScrollDown.Visibility = Visibility.Hidden;
                }
            };

        // The scroller goes to DescriptionHost rather than ControlHost and is never added to the
        // focus manager.
        DescriptionHost.Children.Add(_scrollDescription);

        // list

        _listPrograms.Name = "list";
        _listPrograms.List = new UIListTextFrameworkElement<VProgram>(_programs);

        // Three visible rows, placed in column 0, row 0, spanning three grid rows.
        ConfigureList(_listPrograms, 3, 0, 0, 3);
        _listPrograms.ItemConverter = new VProgramSETConverter();

        // Peer order is north, south, east, west, previous, next; from the list, east and next go
        // to Resume and previous goes to More.
        ConfigurePeers(_listPrograms, null, null, _btnResume, null, _btnMore, _btnResume);

        // buttons

        _btnResume.Name = "btnResume";
        // Buttons occupy columns 2, 4 and 6 of rows 0 and 2: Resume, Menu and Zoom on top,
        // Bookmarks, Chapter and More below. Each Name is set before the Configure call because
        // ConfigureButton reads button.Name.
        ConfigureButton(_btnResume, 2, 0, "Resume", null, null);

        // The previous/next peers chain list, Resume, Menu, Zoom, Bookmarks, Chapter, More and
        // back to the list, so repeated next presses cycle through all seven elements.
        ConfigurePeers(_btnResume, null, _btnBookmark, _btnMenu, _listPrograms, _listPrograms, _btnMenu);

        ConfigureFocus(_btnResume, "Resume playback");

        _btnResume.OnClick += () =>
            {
            // Success with Action.None tells the owner only to resume.
            Helper.Close(true, new Parameters(Action.None));
            };

        //------------------------------

        _btnBookmark.Name = "btnBookmark";
        ConfigureButton(_btnBookmark, 2, 2, "Bookmarks", null, null);

        ConfigurePeers(_btnBookmark, _btnResume, null, _btnChapter, _listPrograms, _btnZoom, _btnChapter);

        ConfigureFocus(_btnBookmark, "Go to a bookmark, or manage bookmarks");
        
        _btnBookmark.OnClick += () =>
            {
            // SelectedProgram also redraws the details; with no valid selection the click does
            // nothing.
            VProgram vp = SelectedProgram();

            if (vp == null)
                {
                return;
                }

            IUIDialog result = Manager.Open_Bookmarks(vp);

            if (result != null)
                {
                // The pause dialog closes with Action.Bookmark and the bookmark dialog's data only
                // when that dialog reports success; otherwise it stays open.
                result.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                    {
                    if (success)
                        {
                        Helper.Close(true, new Parameters(Action.Bookmark, data));
                        }
                    };
                }
            };

        // Runs after any DisplayProgram call above, so the envelope check decides the button's
        // initial state.
        _btnBookmark.FocusHelper.Enabled = (vmediumEnvelope != null);

        //------------------------------
        
        _btnMenu.Name = "btnMenu";
        ConfigureButton(_btnMenu, 4, 0, "Menu", null, null);

        ConfigurePeers(_btnMenu, null, _btnChapter, _btnZoom, _btnResume, _btnResume, _btnZoom);

        ConfigureFocus(_btnMenu, "Go to DVD menu");

        _btnMenu.OnClick += () =>
            {
            Helper.Close(true, new Parameters(Action.Menu));
            };

        // Menu can take focus only when the caller reports a disc menu.
        _btnMenu.FocusHelper.Enabled = hasMenu;

        //------------------------------

        _btnChapter.Name = "btnChapter";
        ConfigureButton(_btnChapter, 4, 2, "Chapter", null, null);

        ConfigurePeers(_btnChapter, _btnMenu, null, _btnMore, _btnBookmark, _btnBookmark, _btnMore);

        ConfigureFocus(_btnChapter, "Jump to a chapter");

        _btnChapter.OnClick += () =>
            {
            // The chapter dialog gets the values captured at construction, e.g. current chapter 3
            // of 12.
            IUIDialog result = Manager.Open_SelectChapter(currentChapter, chapterCount);

            if (result != null)
                {
                result.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                    {
                    if (success && (data != null))
                        {
                        try
                            {
                            // The cast throws if the chapter dialog returns anything but a boxed
                            // int, and the empty catch then leaves the pause dialog open. The int
                            // argument selects the Index constructor, so the chapter arrives in
                            // Parameters.Index.
                            Helper.Close(true, new Parameters(Action.Chapter, (int)data));
                            }
                        catch
                            {
                            }
                        }
                    };
                }
            };

        // With no chapters the button cannot take focus.
        _btnChapter.FocusHelper.Enabled = (chapterCount > 0);

        //------------------------------
        
        _btnZoom.Name = "btnZoom";
        ConfigureButton(_btnZoom, 6, 0, "Zoom", null, null);

        ConfigurePeers(_btnZoom, null, _btnMore, null, _btnMenu, _btnMenu, _btnBookmark);

        ConfigureFocus(_btnZoom, "Change to next zoom mode");

        _btnZoom.OnClick += () =>
            {
            // Closes at once with ZoomCycle; no sub-dialog is involved.
            Helper.Close(true, new Parameters(Action.ZoomCycle));
            };

        //------------------------------
        
        _btnMore.Name = "btnMore";
        ConfigureButton(_btnMore, 6, 2, "More...", null, null);

        ConfigurePeers(_btnMore, _btnZoom, null, null, _btnChapter, _btnChapter, _listPrograms);

        ConfigureFocus(_btnMore, "Additional functions (audio, subtitle, etc.)");

        _btnMore.OnClick += () =>
            {
            // With no valid selection the additional dialog receives Guid.Empty.
            Guid currentProgramGuid = Guid.Empty;

            VProgram vp = SelectedProgram();

            if (vp != null)
                {
                currentProgramGuid = vp.Guid;
                }

            IUIDialog result = Manager.Open_Additional(
                    currentProgramGuid,
                    currentAudio,
                    currentSubpic,
                    mediaAttributes);

            if (result != null)
                {
                result.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                    {
                    if (success)
                        {
                        // Unlike the other buttons, the sub-dialog's data is passed on as is, not
                        // wrapped in Parameters, so the owner receives whatever the additional
                        // dialog produced.
                        Helper.Close(true, data);
                        }
                    };
                }
            };

        //--------------------------

        // pretend user selected something

        SelectedProgram();

        // The SelectedProgram call just above shows the list's initially selected program, if any;
        // focus then starts on Resume.
        FocusMgr.Set(_btnResume);
        }
    #endregion

    #region Layout
    //------------------------------

    private UIDEScrollTextBlock _scrollDescription = new UIDEScrollTextBlock();

    //------------------------------

    private ObservableCollection<VProgram> _programs = new ObservableCollection<VProgram>();

    //------------------------------

    private UIDETextList<VProgram> _listPrograms = new UIDETextList<VProgram>();

    //------------------------------

    private UIDEButton _btnResume = new UIDEButton();

    private UIDEButton _btnBookmark = new UIDEButton();

    private UIDEButton _btnMenu = new UIDEButton();

    private UIDEButton _btnChapter = new UIDEButton();

    private UIDEButton _btnZoom = new UIDEButton();

    private UIDEButton _btnMore = new UIDEButton();

    //------------------------------
    #endregion

    #region IUIDialog Members
    /// <summary>
    /// 
    /// </summary>
    public UIDialogHelper Helper
        {
        get
            {
            return _helper;
            }
        }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="height"></param>
    /// <param name="width"></param>
    public void PerformLayout(double height, double width)
        {
        // NaN sizes mean no size is known yet; they are ignored.
        if (double.IsNaN(height) || double.IsNaN(width))
            {
            return;
            }

        // Sizes of 50 or less are ignored, so the last accepted size stays in effect.
        if (height <= 50 || width <= 50)
            {
            return;
            }

        Height = height;
        Width = width;

        // The border scales with height, e.g. a height of 600 gives a thickness of 6 on each side.
        _border.BorderThickness = new Thickness(height / 100);

        _focusMgr.PerformLayout(height, width);
        }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="actionReqMsg"></param>
    public void PerformAction(Control.ActionRequestMessage actionReqMsg)
        {
        // Shared dialog handling runs first and may mark the message handled, which the check
        // below respects.
        UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

        // Only key-up messages close the dialog, so releasing Cancel or Escape ends it, not
        // pressing it.
        if (actionReqMsg.Direction == Control.PlayerActionDirection.Up)
            {
            switch (actionReqMsg.Action)
                {
                case Control.PlayerAction.Cancel:         // exit dialog
                    {
                    // Closes with success and null data, unlike Resume, which sends Parameters
                    // with Action.None.
                    Helper.Close(true, null);
                    return;
                    }

                case Control.PlayerAction.KeyPress: // exit dialog on Escape
                    if (actionReqMsg.Key == System.Windows.Input.Key.Escape)
                    {
                    Helper.Close(true, null);
                    return;
                    }
                    break;
                }
            }

        // Unhandled input goes to the description scroller unless the list has focus, so arrow
        // keys scroll the plot summary while a button is focused.
        if (!actionReqMsg.Handled)
            {
            if (FocusMgr.Focused != _listPrograms)
                {
                _scrollDescription.PerformAction(actionReqMsg);
                }
            }

        // Marks the message consumed after all handling above.
        UIDialog.ConsumeAction(actionReqMsg);
        }
    #endregion

    #region Public Properites
    /// <summary>
    /// 
    /// </summary>
    public UIDialogManager Manager
        {
        get { return _manager; }
        private set { _manager = value; }
        }

    /// <summary>
    /// 
    /// </summary>
    public UIDFocusManager FocusMgr
        {
        get { return _focusMgr; }
        }

    /// <summary>
    /// 
    /// </summary>
    public FrmMain Core
        {
        get { return _core; }
        private set { _core = value; }
        }
    #endregion

    #region LogSource, LogFilter, Log
    /// <summary>
    /// The source names tag every log entry from this dialog.
    /// </summary>
    LogMessageSource _logSource = new LogMessageSource("AMS/LandarexVideoPlayer", "Dialog/Pause");

    /// <summary>
    /// 
    /// </summary>
    public LogMessageSource LogSource
        {
        get { return _logSource; }
        set { _logSource = value; }
        }

    /// <summary>
    /// 
    /// </summary>
    public LogLevel _logFilter = LogLevel.Info;

    /// <summary>
    /// 
    /// </summary>
    public LogLevel LogFilter
        {
        get { return _logFilter; }
        set { _logFilter = value; }
        }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="message"></param>
    /// <param name="level"></param>
    protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
        // A message is written only when its level is not below LogFilter, which starts at Info.
        if (level < _logFilter)
            {
            return;
            }

        Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
    #endregion

    #region Private Helper Methods

    /// <summary>
    /// Clears every detail field first, so a null program leaves the panel blank and a new program
    /// never shows stale values from the previous one. It then fills each field from the program,
    /// hides season and episode parts that are zero or negative, marks an expiry date in red, and
    /// loads cover art on a worker thread. Called from the constructor and from SelectedProgram.
    /// </summary>
    private void DisplayProgram(VProgram program)
        {
        // clear

        txtbTitle.Text = "";
        txtbTitleCutName.Text = "";
        txtbExpires.Text = "";

        txtbSeason.Text = "";
        txtbEpisode.Text = "";

        txtbAudienceRating.Text = "";
        txtbRunningTime.Text = "";
        txtbReleaseDate.Text = "";
        txtbAspectRatio.Text = "";
        txtbGenres.Text = "";
        txtbCategories.Text = "";

        txtbDirectors.Text = "";
        txtbActors.Text = "";

        _scrollDescription.Text = "";

        //--------------------------

        // determine

        if (program == null)
            {
            // A null program leaves the fields empty; cover art and the Bookmarks state are left
            // as they were.
            return;
            }

        //--------------------------

        // field = name (ie Diner)

        txtbTitle.Text = program.TitleDisplay;

        //--------------------------

        // field = cut name

        txtbTitleCutName.Text = program.TitleCutName;

        // For example, the cut name "Extended" becomes "Extended (3D)", and an empty or whitespace
        // cut name becomes "3D".
        if (program.ThreeD == true)
            {
            if (string.IsNullOrWhiteSpace(txtbTitleCutName.Text))
                {
                txtbTitleCutName.Text = "3D";
                }
            else
                {
                txtbTitleCutName.Text = txtbTitleCutName.Text + " (3D)";
                }
            }

        //--------------------------

        // field = release date

        if (Manager.Core.ShowFullReleaseDate == true)
            {
            // The full date uses ToPrettyString with three format strings; otherwise only the year
            // is shown, e.g. 1999. Like rating, running time and aspect ratio, the text ends in
            // two spaces.
            txtbReleaseDate.Text = program.ReleaseDate.ToPrettyString("MMM, d yyyy", "MMMM yyyy", "yyyy") + "  ";
            }
        else
            {
            txtbReleaseDate.Text = program.ReleaseDate.Year.ToString() + "  ";
            }

        //--------------------------

        // field = (audience) rating

        txtbAudienceRating.Text = AudienceRatingHelper.ToPrettyString(program.AudienceRating, program.AudienceRatingUser) + "  ";

        //--------------------------

        // field = running time

        txtbRunningTime.Text = program.RunningTime.ToString() + " min  ";

        //--------------------------

        // field = aspect ratio

        txtbAspectRatio.Text = AspectRatioHelper.ToLongString(program.VideoAspectRatio) + "  ";

        //--------------------------

        // field = season

        txtbSeason.Text = program.Season.ToString();

        // Everything is made visible first and hidden by the checks below, so a previous program's
        // hidden state does not carry over. With season 2 and episode 0, the season shows but the
        // divider and episode are hidden; the divider shows only when both are positive.
        lblSeason.Visibility = Visibility.Visible;
        txtbSeason.Visibility = Visibility.Visible;
        lblSeasonEpisodeDivider.Visibility = Visibility.Visible;
        lblEpisode.Visibility = Visibility.Visible;
        txtbEpisode.Visibility = Visibility.Visible;

        if (program.Season <= 0)
            {
            lblSeason.Visibility = Visibility.Hidden;
            txtbSeason.Visibility = Visibility.Hidden;
            lblSeasonEpisodeDivider.Visibility = Visibility.Hidden;
            }

        //--------------------------

        // field = episode

        txtbEpisode.Text = program.Episode.ToString();

        if (program.Episode <= 0)
            {
            lblSeasonEpisodeDivider.Visibility = Visibility.Hidden;
            lblEpisode.Visibility = Visibility.Hidden;
            txtbEpisode.Visibility = Visibility.Hidden;
            }

        //--------------------------

        // field = categories

        txtbCategories.Text = CategoryInSomething.ToString(program.Categories.ToArray());

        //--------------------------

        // field = genres

        txtbGenres.Text = GenreInSomething.ToString(program.Genres.ToArray());

        //--------------------------

        // field = directors

        var tmpDirectors = program.Participants.Where(a => a.Kind == ParticipantKind.Director).ToList();

        // The singular label is used only for exactly one director; zero or several use the
        // plural.
        if (tmpDirectors.Count == 1)
            {
            lblDirectors.Text = "Director : ";
            }
        else
            {
            lblDirectors.Text = "Directors: ";
            }

        txtbDirectors.Text = ParticipantInSomething.ToString(tmpDirectors.ToArray());

        //--------------------------

        // field = actors

        var tmpActors = program.Participants.Where(a => a.Kind == ParticipantKind.Actor).ToList();

        txtbActors.Text = ParticipantInSomething.ToString(tmpActors.ToArray());

        //--------------------------

        // field = plot summary (description)

        _scrollDescription.Text = program.PlotSummary;
        // Each new program starts its description at the top.
        _scrollDescription.ScrollToHome();

        //--------------------------

        // field = expires

        txtbExpires.Text = "Never";
        txtbExpires.Foreground = new SolidColorBrush(Colors.White);

        // The panel stays hidden and the text stays "Never" unless Expires is later than
        // DateTime.MinValue, which counts as no date.
        spExpires.Visibility = Visibility.Hidden;

        if (program.Expires > DateTime.MinValue)
            {
            txtbExpires.Text = string.Format("{0:MMM d, yyyy}", program.Expires);
            txtbExpires.Foreground = new SolidColorBrush(Colors.Red);

            spExpires.Visibility = Visibility.Visible;
            }

        //--------------------------

        // field = title art

        (new Thread(() =>
            {
            // Cover art is fetched on a new thread so the dialog does not wait for it; results are
            // applied through Dispatcher.BeginInvoke because WPF elements may only be changed on
            // their owning thread.
            try
                {
                BitmapImage bmpImage = Core.GetCoverArt(program.ArtMD5);

                // Freezing makes the bitmap usable on the UI thread even though it was created on
                // this worker thread.
                bmpImage.Freeze();

                Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                    imgCoverArt.Source = bmpImage;
                    }));
                }
            catch
                {
                // Any failure, including a null result from GetCoverArt, shows the default video
                // cover icon instead.
                Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                    imgCoverArt.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_COVERART_VIDEO_INGOBLUE));
                    }));
                }
            })).Start();

        //--------------------------

        // button states

        _btnBookmark.FocusHelper.Enabled = (program != null);
        }

    //------------------------------

    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        // Font sizes follow the grid height, e.g. 420 pixels gives 20, which
        // UITools.CalculateFontSize turns into the font size for every label, value and the
        // description.
        double size = e.NewSize.Height / 21;

        lblRunningTime.FontSize = UITools.CalculateFontSize(size, 1);
        txtbRunningTime.FontSize = UITools.CalculateFontSize(size, 1);

        lblAudienceRating.FontSize = UITools.CalculateFontSize(size, 1);
        txtbAudienceRating.FontSize = UITools.CalculateFontSize(size, 1);

        lblReleaseDate.FontSize = UITools.CalculateFontSize(size, 1);
        txtbReleaseDate.FontSize = UITools.CalculateFontSize(size, 1);

        lblAspectRatio.FontSize = UITools.CalculateFontSize(size, 1);
        txtbAspectRatio.FontSize = UITools.CalculateFontSize(size, 1);

        lblGenres.FontSize = UITools.CalculateFontSize(size, 1);
        txtbGenres.FontSize = UITools.CalculateFontSize(size, 1);

        lblCategories.FontSize = UITools.CalculateFontSize(size, 1);
        txtbCategories.FontSize = UITools.CalculateFontSize(size, 1);

        lblDirectors.FontSize = UITools.CalculateFontSize(size, 1);
        txtbDirectors.FontSize = UITools.CalculateFontSize(size, 1);

        lblActors.FontSize = UITools.CalculateFontSize(size, 1);
        txtbActors.FontSize = UITools.CalculateFontSize(size, 1);

        _scrollDescription.TextFontSize = UITools.CalculateFontSize(size, 1);
        }

    private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        if (e.WidthChanged == true)
            {
            // For example, a width of 400 gives the expiry view box a top margin of 20.
            double w = e.NewSize.Width / 20;  // experimentally formed

            vbExpires.Margin = new Thickness(0, w, 0, 0);
            }
        }

    //------------------------------

    private VProgram SelectedProgram()
        {
        // Any failure, such as a selected index of -1 or past the end of the collection, returns
        // null and leaves the current details unchanged.
        try
            {
            VProgram vp = _programs[_listPrograms.SelectedIndex];

            if (vp == null)
                {
                return null;
                }

            // Reading the selection also redraws the details, so every caller that asks for the
            // selected program refreshes the panel.
            DisplayProgram(vp);

            return vp;
            }
        catch
            {
            return null;
            }
        }

    //------------------------------

    // list

    private void ConfigureList(UIDETextList<VProgram> list, int rowCount, int column, int row, int rowSpan)
        {
        if (list == null)
            {
            return;
            }

        list.RowCount = rowCount;
        list.SetValue(Grid.ColumnProperty, column);
        list.SetValue(Grid.RowProperty, row);
        list.SetValue(Grid.RowSpanProperty, rowSpan);

        // ConfigureList sets the list's hint text itself, so the constructor does not call
        // ConfigureFocus for the list.
        ConfigureFocus(list, "Select an episode...");

        // Each selection change redraws the details through SelectedProgram.
        list.OnIndexChanged += delegate(int index)
            {
            SelectedProgram();
            };

        ControlHost.Children.Add(list);
        FocusMgr.Add(list);
        }

    // button

    private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
        if (button == null)
            {
            return;
            }

        // Every button here passes null for both icon URIs.
        button.Configure(column, row, label, enabledUri, disabledUri, null);
        button.Mode = UIDEButton.ButtonMode.LabelSouth;

        button.RegisterName(button.Name, this);

        ControlHost.Children.Add(button);
        // Adding the button to the focus manager lets arrow navigation and FocusMgr.Set reach it.
        FocusMgr.Add(button);
        }

    // scroller

    private void ConfigureScroller(UIDEScrollTextBlock scroller, int column, int row, string text, bool hideSelectionRectangle)
        {
        if (scroller == null)
            {
            return;
            }

        scroller.SetValue(Grid.ColumnProperty, column);
        scroller.SetValue(Grid.RowProperty, row);

        scroller.Text = text;
        scroller.HideSelectionRectangle = hideSelectionRectangle;

        scroller.RegisterName(scroller.Name, this);
        }

    // peers

    private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
        if (button == null)
            {
            return;
            }

        // Any peer may be null, meaning no neighbor in that direction.
        button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

    // focus+peer

    private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
        if (focusable == null)
            {
            return;
            }

        // The hint goes to _txtbDescription, a text block separate from the scrolling plot
        // description.
        focusable.FocusHelper.OnFocusGained += sender =>
            {
            _txtbDescription.Text = message;
            };
        }

    #endregion
    }

  //----------------------------------------
  }
