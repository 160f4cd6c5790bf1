/*
 * Shows a dialog for choosing a filter for a series list: no filter, a category, a genre, a
 * participant or keywords. The kind list drives which one of three value lists is visible and
 * focusable; its index changes run SelectKind, and the value lists' index changes run
 * DisplayDescription to refresh the caption. A click on a value, or on "None", closes the dialog
 * through the helper with a Result holding the kind and the value text. Keyword opens the full
 * keyboard dialog instead and closes only when a non-blank entry comes back. The constructor can
 * preselect a kind and a value from strings, matched without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;
using EltaTo.Media;
using EltaTo.Media.Generic;

using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
  /// <summary>
  /// Interaction logic for UIDVSeriesFilter.xaml
  /// </summary>
  public partial class UIDVSeriesFilter : UserControl, IUIDialog, IActionPerformer
  {
    #region Result sub type
    /// <summary>
    /// Result handed to Helper.Close. Value is "" for None, the list string for category and genre,
    /// the participant's Name (not Display) for participant, and the typed text for keyword.
    /// </summary>
    public class Result
    {
      private FilterKind _kind;
      public FilterKind Kind
      {
        get { return _kind; }
        private set { _kind = value; }
      }
      private string _value = "";
      public string Value
      {
        get { return _value; }
        set { _value = value; }
      }

      public Result(FilterKind kind, string value)
      {
        this.Kind = kind;
        this.Value = value;
      }
    }
    #endregion

    #region Internal Members
    private UIDialogHelper _helper;
    public UIDialogHelper Helper { get { return _helper; } }
    #endregion

    #region Constructor(s)
    /// <summary>
    /// Builds and wires the four lists and then applies the incoming filter. The preselection runs
    /// only after every handler is attached and every list is filled, because the value lookup
    /// reads the kind back through SelectedFilter. A null manager throws, but only after
    /// InitializeComponent and the helper have run.
    /// </summary>
    public UIDVSeriesFilter(UIDialogManager manager,
                            string filterKind,
                            string filterValue)
    {
      InitializeComponent();

      _helper = new UIDialogHelper(this);

      if (manager == null)
      {
        throw new ArgumentNullException("manager");
      }

      this.Manager = manager;

      // [Kind]
      _options.Add("None");
      _options.Add("Category");
      _options.Add("Genre");
      _options.Add("Participant");
      _options.Add("Keyword");

      _listKind.List = new UIListTextFrameworkElement<string>(_options);

      _listKind.RowCount = 7;

      _listKind.SetValue(Grid.ColumnProperty, 1);
      _listKind.SetValue(Grid.RowProperty, 3);

      // The third argument links the four lists in a ring, Kind to Categories to Genres to
      // Participants and back to Kind. The fourth runs the same ring in reverse.
      _listKind.FocusHelper.SetPeers(null,
                                     null,
                                     _listCategories,
                                     _listParticipants,
                                     _listParticipants,
                                     _listCategories);

      _listKind.OnIndexChanged += (index) => {
        SelectKind();
      };

      // None closes at once with an empty value. Keyword asks for text. Category, Genre and
      // Participant move focus on to the value list, so the user picks the value there.
      _listKind.OnClick += () => {
        switch (SelectedFilter())
        {
          case FilterKind.None:
            this.Helper.Close(true, new Result(FilterKind.None, ""));
            break;

          case FilterKind.Keyword:
            // The keyboard's prefill is built from these words, each followed by a space, and then
            // trimmed; with this empty array the keyboard opens blank.
            var initial = new string[] {};
            var builder = new StringBuilder();

            if (initial != null)
            {
              foreach (var word in initial)
              {
                builder.Append(word);
                builder.Append(" ");
              }
            }

            var dialog = this.Manager.Open_Keyboard_Full("Filter Series: Show those containing ANY of these words", builder.ToString().Trim()) as UIDKeyboardFull;
            if (dialog != null)
            {
              // This dialog closes only if the keyboard closes with success and non-whitespace
              // text. Otherwise it stays open on the kind list. The text is passed on as typed,
              // without trimming.
              dialog.Helper.OnClosed += (sender, success, data) => {
                if (success && !string.IsNullOrWhiteSpace(data as string))
                {
                  this.Helper.Close(true, new Result(FilterKind.Keyword, (string)data));
                }
              };
            }
            break;

          default:
            this.FocusMgr.Shift(FocusDirection.Next);
            break;
        }
      };

      Host.Children.Add(_listKind);
      this.FocusMgr.Add(_listKind);

      // [Categories] List
      _listCategories.List = new UIListTextFrameworkElement<string>(this.Manager.Core.VCategories);

      _listCategories.RowCount = 7;

      // Value lists start hidden; SelectKind shows only the one that fits the chosen kind.
      _listCategories.Visibility = System.Windows.Visibility.Collapsed;

      // All three value lists share column 3, row 3, so they overlap and only the visible one is
      // seen.
      _listCategories.SetValue(Grid.ColumnProperty, 3);
      _listCategories.SetValue(Grid.RowProperty, 3);

      _listCategories.FocusHelper.SetPeers(null,
                                           null,
                                           _listGenres,
                                           _listKind,
                                           _listKind,
                                           _listGenres);

      _listCategories.OnIndexChanged += (index) => {
        DisplayDescription();
      };

      _listCategories.OnClick += () => {
        this.Helper.Close(true, new Result(FilterKind.Category, SelectedCategory()));
      };

      Host.Children.Add(_listCategories);
      this.FocusMgr.Add(_listCategories);

      // [Genres] List
      _listGenres.List = new UIListTextFrameworkElement<string>(this.Manager.Core.VGenres);

      _listGenres.RowCount = 7;

      _listGenres.Visibility = System.Windows.Visibility.Collapsed;

      _listGenres.SetValue(Grid.ColumnProperty, 3);
      _listGenres.SetValue(Grid.RowProperty, 3);

      _listGenres.FocusHelper.SetPeers(null,
                                       null,
                                       _listParticipants,
                                       _listCategories,
                                       _listCategories,
                                       _listParticipants);

      _listGenres.OnIndexChanged += (index) => {
        DisplayDescription();
      };

      _listGenres.OnClick += () => {
        this.Helper.Close(true, new Result(FilterKind.Genre, SelectedGenre()));
      };

      Host.Children.Add(_listGenres);
      this.FocusMgr.Add(_listGenres);

      // [Participants] List
      _listParticipants.List = new UIListTextFrameworkElement<Participant>(this.Manager.Core.VParticipants);
      // The converter supplies the text shown for each Participant item.
      _listParticipants.ItemConverter = new ParticipantConverter();

      _listParticipants.RowCount = 7;

      _listParticipants.Visibility = System.Windows.Visibility.Collapsed;

      _listParticipants.SetValue(Grid.ColumnProperty, 3);
      _listParticipants.SetValue(Grid.RowProperty, 3);

      _listParticipants.FocusHelper.SetPeers(null,
                                             null,
                                             _listKind,
                                             _listGenres,
                                             _listGenres,
                                             _listKind);

      _listParticipants.OnIndexChanged += (index) => {
        DisplayDescription();
      };

      _listParticipants.OnClick += () => {
        // Closes with the participant's Name, while the caption and the preselection below use
        // Display.
        this.Helper.Close(true, new Result(FilterKind.Participant, SelectedParticipantName()));
      };

      Host.Children.Add(_listParticipants);
      this.FocusMgr.Add(_listParticipants);

      // Filter
      if (!string.IsNullOrEmpty(filterKind))
      {
        // Each known kind string sets the matching index in _options. A string that matches none
        // of them leaves the kind list's selection unchanged.
        if (filterKind.Equals("Category", StringComparison.OrdinalIgnoreCase))
        {
          _listKind.SelectedIndex = 1;
        }

        if (filterKind.Equals("Genre", StringComparison.OrdinalIgnoreCase))
        {
          _listKind.SelectedIndex = 2;
        }

        if (filterKind.Equals("Participant", StringComparison.OrdinalIgnoreCase))
        {
          _listKind.SelectedIndex = 3;
        }

        if (filterKind.Equals("Keyword", StringComparison.OrdinalIgnoreCase))
        {
          _listKind.SelectedIndex = 4;
        }
      }

      if (!string.IsNullOrEmpty(filterValue))
      {
        // Each loop stops at the first case-insensitive match because it also tests index < 0.
        // Example: categories ["Drama", "News"] with filterValue "news" give index 1. If nothing
        // matches, the list keeps its current selection.
        int index = -1;

        switch (SelectedFilter())
        {
          // Keywords have no list to preselect, so filterValue is ignored here.
          case FilterKind.Keyword:
            break;

          case FilterKind.Category:
            for (int i = 0; i < this.Manager.Core.VCategories.Count() && index < 0; i++)
            {
              var category = this.Manager.Core.VCategories[i];
              if (filterValue.Equals(category, StringComparison.OrdinalIgnoreCase))
              {
                index = i;
              }
            }

            if (index > -1)
            {
              _listCategories.SelectedIndex = index;
            }
            break;

          case FilterKind.Genre:
            for (int i = 0; i < this.Manager.Core.VGenres.Count() && index < 0; i++)
            {
              var genre = this.Manager.Core.VGenres[i];
              if (filterValue.Equals(genre, StringComparison.OrdinalIgnoreCase))
              {
                index = i;
              }
            }

            if (index > -1)
            {
              _listGenres.SelectedIndex = index;
            }
            break;

          case FilterKind.Participant:
            for (int i = 0; i < this.Manager.Core.VParticipants.Count() && index < 0; i++)
            {
              // Participants are matched on Display text, not on Name.
              var participant = this.Manager.Core.VParticipants[i].Display;
              if (filterValue.Equals(participant, StringComparison.OrdinalIgnoreCase))
              {
                index = i;
              }
            }

            if (index > -1)
            {
              _listParticipants.SelectedIndex = index;
            }
            break;
        }
      }

      // [Description]
      DisplayDescription();

      // Focus always starts on the kind list, even when a value was preselected.
      this.FocusMgr.Set(_listKind);

      // [Background]
      this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
    }
    #endregion

    #region Public Interface
    public void PerformLayout(double height, double width)
    {
      // double.Equals treats NaN as equal to NaN, unlike ==, so unset sizes are caught here. Sizes
      // of 50 or less are also ignored.
      if (height.Equals(double.NaN) || width.Equals(double.NaN)) return;
      if (height <= 50.0 || width <= 50.0) return;

      // Example: height 800 and width 1000 give a 400 by 400 dialog, corner radius 20 and border
      // thickness 8.
      this.Height = height * .5;
      this.Width = width * .4;

      _border.CornerRadius = new CornerRadius(height / 40.0);
      _border.BorderThickness = new Thickness(height / 100.0);

      _focusMgr.PerformLayout(height,
                              width);
    }

    /// <summary>
    /// Lets the shared dialog logic act on the message with this helper and focus manager, then
    /// passes it to ConsumeAction.
    /// </summary>
    public void PerformAction(ActionRequestMessage actionReqMsg)
    {
      UIDialog.PerformAction(this.Helper,
                             this.FocusMgr,
                             actionReqMsg);

      UIDialog.ConsumeAction(actionReqMsg);
    }
    #endregion

    #region Manager Reference
    private UIDialogManager _manager;
    public UIDialogManager Manager
    {
      get { return _manager; }
      private set { _manager = value; }
    }
    #endregion

    #region Focus Management
    private UIDFocusManager _focusMgr = new UIDFocusManager();
    public UIDFocusManager FocusMgr { get { return _focusMgr; } }
    #endregion

    #region Internal UI elements
    /// <summary>
    /// Only _listKind is filled from a collection owned here; the value lists display the core's
    /// category, genre and participant collections.
    /// </summary>
    private ObservableCollection<string> _options = new ObservableCollection<string>();
    private UIDETextList<string> _listKind = new UIDETextList<string>();
    private UIDETextList<string> _listCategories = new UIDETextList<string>();
    private UIDETextList<string> _listGenres = new UIDETextList<string>();
    private UIDETextList<Participant> _listParticipants = new UIDETextList<Participant>();

    public enum FilterKind
    {
      None,
      Category,
      Genre,
      Participant,
      Keyword
    }

    /// <summary>
    /// Maps the kind list's index to a kind. Any index outside 1 to 4, including -1 for no
    /// selection, yields None.
    /// </summary>
    private FilterKind SelectedFilter()
    {
      switch (_listKind.List.SelectedIndex)
      {
        case 1: return FilterKind.Category;
        case 2: return FilterKind.Genre;
        case 3: return FilterKind.Participant;
        case 4: return FilterKind.Keyword;
        default: return FilterKind.None;
      }
    }

    /// <summary>
    /// Hides all value lists and disables their focus, then shows and enables only the one for the
    /// chosen kind. That list's selection is reset to 0, so changing kind discards an earlier pick.
    /// None and Keyword leave every value list hidden.
    /// </summary>
    private void SelectKind()
    {
      _listCategories.Visibility = System.Windows.Visibility.Collapsed;
      _listGenres.Visibility = System.Windows.Visibility.Collapsed;
      _listParticipants.Visibility = System.Windows.Visibility.Collapsed;

      _listCategories.FocusHelper.Enabled = false;
      _listGenres.FocusHelper.Enabled = false;
      _listParticipants.FocusHelper.Enabled = false;

      switch (this.SelectedFilter())
      {
        case FilterKind.Category:
          _listCategories.SelectedIndex = 0;
          _listCategories.Visibility = System.Windows.Visibility.Visible;
          _listCategories.FocusHelper.Enabled = true;
          break;

        case FilterKind.Genre:
          _listGenres.SelectedIndex = 0;
          _listGenres.Visibility = System.Windows.Visibility.Visible;
          _listGenres.FocusHelper.Enabled = true;
          break;

        case FilterKind.Participant:
          _listParticipants.SelectedIndex = 0;
          _listParticipants.Visibility = System.Windows.Visibility.Visible;
          _listParticipants.FocusHelper.Enabled = true;
          break;
      }

      this.DisplayDescription();
    }

    /// <summary>
    /// Any exception from the lookup, such as an index out of range, yields "" instead.
    /// </summary>
    private string SelectedCategory()
    {
      try
      {
        return this.Manager.Core.VCategories[_listCategories.SelectedIndex];
      }
      catch {}
      return "";
    }

    private string SelectedGenre()
    {
      try
      {
        return this.Manager.Core.VGenres[_listGenres.SelectedIndex];
      }
      catch {}
      return "";
    }

    /// <summary>
    /// Returns null when the lookup throws; the two methods below turn that null into "".
    /// </summary>
    private Participant SelectedParticipant()
    {
      try
      {
        return this.Manager.Core.VParticipants[_listParticipants.SelectedIndex];
      }
      catch {}
      return null;
    }

    private string SelectedParticipantDisplay()
    {
      var p = this.SelectedParticipant();
      if (p == null) return "";

      return p.Display;
    }

    private string SelectedParticipantName()
    {
      var p = this.SelectedParticipant();
      if (p == null) return "";

      return p.Name;
    }

    /// <summary>
    /// Starts from the None caption and replaces it for other kinds. Only indices 1 to 3 fetch a
    /// value, so for Keyword the value stays empty and the plain keyword caption appears. Example:
    /// genre "Comedy" gives: Show series in genre "Comedy". An empty value gives the caption
    /// without quotes.
    /// </summary>
    private void DisplayDescription()
    {
      txtbDescription.Text = "Remove current filter";

      var value = "";

      switch (_listKind.List.SelectedIndex)
      {
        case 1: value = this.SelectedCategory();       break;
        case 2: value = this.SelectedGenre();          break;
        case 3: value = this.SelectedParticipantDisplay(); break;
      }

      switch (SelectedFilter())
      {
        case FilterKind.Category:
          if (string.IsNullOrEmpty(value))
          {
            txtbDescription.Text = "Show series in category";
          }
          else
          {
            txtbDescription.Text = "Show series in category \"" + value + "\"";
          }
          break;

        case FilterKind.Genre:
          if (string.IsNullOrEmpty(value))
          {
            txtbDescription.Text = "Show series in genre";
          }
          else
          {
            txtbDescription.Text = "Show series in genre \"" + value + "\"";
          }
          break;

        case FilterKind.Participant:
          if (string.IsNullOrEmpty(value))
          {
            txtbDescription.Text = "Show series with participant";
          }
          else
          {
            txtbDescription.Text = "Show series with participant \"" + value + "\"";
          }
          break;

        case FilterKind.Keyword:
          if (string.IsNullOrEmpty(value))
          {
            txtbDescription.Text = "Show series containing keywords";
          }
          else
          {
            txtbDescription.Text = "Show series containing keywords \"" + value + "\"";
          }
          break;
      }
    }
    #endregion

    #region Internal Log Management
    /// <summary>
    /// Source tag attached to every message sent through Log.
    /// </summary>
    private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Video/SeriesFilter");
    public LogMessageSource LogSource
    {
      get { return _logSource; }
      set { _logSource = value; }
    }

    /// <summary>
    /// Minimum level that Log forwards to the logger.
    /// </summary>
    public LogLevel _logFilter = LogLevel.INFORM;
    public LogLevel LogFilter
    {
      get { return _logFilter; }
      set { _logFilter = value; }
    }

    /// <summary>
    /// Drops any message whose level compares below _logFilter and sends the rest to the shared
    /// Logger instance. Calls without a level use VERBOSE.
    /// </summary>
    protected void Log(string message, LogLevel level = LogLevel.VERBOSE)
    {
      if (level < _logFilter) return;

      Logger.GetInstance().Log(new LogMessage(_logSource,
                                              message,
                                              level));
    }
    #endregion
  }
}
