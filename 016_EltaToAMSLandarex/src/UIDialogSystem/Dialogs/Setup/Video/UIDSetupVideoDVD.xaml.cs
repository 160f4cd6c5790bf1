/*
 * Builds a setup dialog for the DVD playback path with a video decoder list, an audio decoder list
 * and three channel option buttons. Each control is placed on a grid, given focus peers and a
 * description message. The constructor loads the current selections from Manager.Core.Config, and
 * a local setup flag keeps the change handlers quiet until every control is initialised. After
 * that, each user change writes the matching config value and calls Touch. The decoder lists start
 * unfocusable until PerformAction collects the digits 9, 1, 1 into UnlockCode, and the chosen
 * audio decoder decides through EnableOptions which channel buttons can take focus.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;

using Alvotor.Logging;
using Alvotor.VideoEngine.Engine.Support;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    /// <summary> 
    /// User Interface Dialog that allows video decoder, audio decoder and audio channel selection
    /// when using the DVD Video player.
    /// </summary>
    /// <remarks> 
    /// Each dropdown and options button has their own FocusHelper that goes through the next "keydown"
    /// to move to which peer they should go to.
    /// 
    /// Note also that the decoder lists cannot receive focus by default. Type in 911 in the dialog to
    /// enable them.
    /// </remarks>
  public partial class UIDSetupVideoDVD : UserControl, IUIDialog, IActionPerformer {
    // Interface properties/methods - IUIDialog
    private UIDialogHelper      _helper;
    public  UIDialogHelper      Helper       { get { return _helper; } }

    /// <summary>
    /// Sizes the dialog from the available area. With a height of 800 and a width of 1000 the
    /// dialog becomes 360 by 550, with a corner radius of 20 and a border of 8. Both border values
    /// scale from the full height passed in, not from the dialog's own height, and the focus
    /// manager is laid out with the same full dimensions.
    /// </summary>
    public  void                PerformLayout(double height, double width) {
      // Any NaN dimension, or one of 50 or less, returns before anything changes, so the dialog
      // keeps its previous size and border.
      if(height.Equals(Double.NaN)) { return; }
      if(width.Equals(Double.NaN)) { return; }
      if(height <= 50) { return; }
      if(width  <= 50) { return; }

      Height = height * 0.45;
      Width  = width  * 0.55;

      _border.CornerRadius  = new CornerRadius(height / 40);
      _border.BorderThickness = new Thickness(height / 100);

      _focusMgr.PerformLayout(height, width);
    }

    // Interface properties/methods - IActionPerformer
    public  void                PerformAction(ActionRequestMessage actionReqMsg) {
      // The shared dialog handling acts on the message first, and only key-down messages it leaves
      // unhandled feed the unlock buffer. Keys 1 and 9, from the main row or the keypad, are
      // appended. Any other key press, any other down action or a handled message clears the
      // buffer. The setter compares the whole string, so 9, 1, 1 typed from empty unlocks, while 1
      // then 9, 1, 1 gives 1911 and does not.
      UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
      if(actionReqMsg.Handled) { UnlockCode = ""; }

      if(!actionReqMsg.Handled && actionReqMsg.Direction == PlayerActionDirection.Down) {
        if(actionReqMsg.Action == PlayerAction.KeyPress) {
          switch(actionReqMsg.Key) {
            case Key.D1: case Key.NumPad1: UnlockCode += "1"; break;
            case Key.D9: case Key.NumPad9: UnlockCode += "9"; break;
            default: UnlockCode = ""; break;
          }
        } else {
          UnlockCode = "";
        }
      }
      UIDialog.ConsumeAction(actionReqMsg);
    }

    /// <summary>
    /// Holds every list and button registered through the Configure helpers, and receives the
    /// starting focus at the end of the constructor.
    /// </summary>
    private UIDFocusManager _focusMgr                = new UIDFocusManager();

    /// <summary>
    /// Backing collections hold the decoder choices in display order. Each text list is built over
    /// its collection, and the change handlers use SelectedIndex to read the chosen Type back from
    /// that collection.
    /// </summary>
    private ObservableCollection<VideoEntry>                 _videoFilters     = new ObservableCollection<VideoEntry>();
    private UIDETextList<VideoEntry>                         _listVideoFilters = new UIDETextList<VideoEntry>();
    private ObservableCollection<AudioEntry>                 _audioFilters     = new ObservableCollection<AudioEntry>();
    private UIDETextList<AudioEntry>                         _listAudioFilters = new UIDETextList<AudioEntry>();

    /// <summary>
    /// Each channel button lists the other two as GroupMembers. Their config values are 0 for
    /// Default, 2 for Stereo and -6 for 5.1 passthrough.
    /// </summary>
    private UIDEOptionButton                                 _optChannels_0    = new UIDEOptionButton();
    private UIDEOptionButton                                 _optChannels_2_0  = new UIDEOptionButton();
    private UIDEOptionButton                                 _optChannels_5_1  = new UIDEOptionButton();

    /// <summary> 
    /// Filter helper class for the Video Decoder list.
    /// </summary>
    private class VideoEntry {
      private VideoDecoderType _type;
      public VideoDecoderType Type { get { return _type; } private set { _type = value; } }

      public VideoEntry(VideoDecoderType type) {
        Type = type;
      }

      /// <summary> 
      /// Get a string version of the type, for easy display of text.
      /// </summary>
      public override string ToString() {
        // None shows as empty row text; every other type shows its enum name.
        if(Type == VideoDecoderType.None) { return ""; }
        else return Type.ToString();
      }
    }

    /// <summary> 
    /// Filter helper class for the Audio Decoder list.
    /// </summary>
    private class AudioEntry {
      private AudioDecoderType _type;
      public AudioDecoderType Type { get { return _type; } private set { _type = value; } }

      public AudioEntry(AudioDecoderType type) {
        Type = type;
      }

      /// <summary> 
      /// Get a string version of the type, for easy display of text.
      /// </summary>
      public override string ToString() {
        // Same display rule as VideoEntry: None shows as empty text, any other audio type shows
        // its enum name.
        if(Type == AudioDecoderType.None) { return ""; }
        else return Type.ToString();
      }
    }

    // User controls.
    private UIDialogManager _manager                  = null;
    /// <summary>
    /// Set once in the constructor; configuration, Core and SkinManager are all reached through it.
    /// </summary>
    public  UIDialogManager Manager { 
      get { return _manager; } 
      private set { _manager = value; } 
    }

    // Focus
    public  UIDFocusManager FocusMgr { get { return _focusMgr; } }

    // State related properties
    private string _unlockCode                        = "";
    /// <summary>
    /// Setting exactly 911 makes both decoder lists focusable. Nothing here disables them again, so
    /// a later reset of the buffer leaves them enabled.
    /// </summary>
    public string UnlockCode { 
      get { return _unlockCode; } 
      private set { 
        _unlockCode = value;
        if(_unlockCode == "911") {
          _listVideoFilters.FocusHelper.Enabled     = true;
          _listAudioFilters.FocusHelper.Enabled     = true;
        }
      }
    }

    // Logging
    private LogMessageSource _logSource               = new LogMessageSource("AMS/Landarex", "Setup/Video");
    public  LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

    public  LogLevel         _logFilter               = LogLevel.Info;
    public  LogLevel         LogFilter { get { return _logFilter; } set { _logFilter = value; } }

    /// <summary> 
    /// Log a message if its level passes the filter.
    /// </summary>
    protected void Log(string message, LogLevel level = LogLevel.Debug) {
      // A message whose level compares below _logFilter is dropped; otherwise it goes to the
      // default Logger instance under _logSource.
      if(level < _logFilter) { return; }
      Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
    }

    /// <summary> 
    /// Constructor.
    /// </summary>
    /// <param name="manager"> Creator's manager, for obtaining application configuration settings.</param>
    public UIDSetupVideoDVD(UIDialogManager manager) {
      InitializeComponent();
      _helper           = new UIDialogHelper(this);

      // The null check runs after InitializeComponent and the helper are created, so those steps
      // still happen when the constructor throws.
      if(manager == null) { throw new ArgumentNullException("manager"); }
      Manager           = manager;
      // setup stays true until every control holds its stored value. Until then the index and
      // state handlers below return early instead of writing the same values back into the config
      // and calling Touch.
      bool setup        = true;

      _videoFilters.Add(new VideoEntry(VideoDecoderType.EVR));
      _videoFilters.Add(new VideoEntry(VideoDecoderType.MadVR));
      _videoFilters.Add(new VideoEntry(VideoDecoderType.LAVVideo));

      // VMR9 is offered only when the running Windows version is older than Vista. On newer
      // systems a stored VMR9 choice matches no entry, so no row is selected from config.
      if(Alvotor.Win32.WindowsVersion.DetermineWinOSVersion.ActualVersion() < Alvotor.Win32.WindowsVersion.WinVersion.Vista) {
        _videoFilters.Add(new VideoEntry(VideoDecoderType.VMR9));
      }
      _videoFilters.Add(new VideoEntry(VideoDecoderType.Other));

      _listVideoFilters.Name        = "listVideoFilters";
      _listVideoFilters.List        = new UIListTextFrameworkElement<VideoEntry>(_videoFilters);
      ConfigureList_Video(_listVideoFilters, 3, 1, 5);
      // Peer order is north, south, east, west, previous, next. Following next from the video list
      // runs video, audio, Default, Stereo, 5.1 and back to video.
      ConfigurePeers(_listVideoFilters, null, null, _listAudioFilters, null, _optChannels_5_1, _listAudioFilters);
      ConfigureFocus(_listVideoFilters, "Select the desired video decoder");
      _listVideoFilters.SetValue(Grid.RowSpanProperty, 5);

      _listVideoFilters.OnIndexChanged += delegate(int index) {
        if(setup) { return; }
        // SelectedIndex indexes _videoFilters directly, because the list was built over that
        // collection in the same order.
        Manager.Core.Config.VideoEngine_DVDVideoPath.Decoder = _videoFilters[_listVideoFilters.SelectedIndex].Type;
        Manager.Core.Config.Touch();
      };
      Host.Children.Add(_listVideoFilters);
      // Selects the entry that matches the stored decoder; if none matches, the list keeps the
      // index it started with.
      for(int i=0; i<_videoFilters.Count; i++) {
        if(_videoFilters[i].Type == Manager.Core.Config.VideoEngine_DVDVideoPath.Decoder) {
          _listVideoFilters.SelectedIndex = i;
        }
      }
      // Focus is turned off only after the stored selection is applied; the 911 unlock code turns
      // it back on.
      _listVideoFilters.FocusHelper.Enabled = false;
      
      _audioFilters.Add(new AudioEntry(AudioDecoderType.DirectShow));
      _audioFilters.Add(new AudioEntry(AudioDecoderType.LAVAudio));
      _audioFilters.Add(new AudioEntry(AudioDecoderType.MadVR));
      _audioFilters.Add(new AudioEntry(AudioDecoderType.Other));
      _audioFilters.Add(new AudioEntry(AudioDecoderType.VideoEngine));

      _listAudioFilters.Name        = "listAudioFilters";
      _listAudioFilters.List        = new UIListTextFrameworkElement<AudioEntry>(_audioFilters);
      ConfigureList_Audio(_listAudioFilters, 3, 3, 5);
      ConfigurePeers(_listAudioFilters, null, null, _optChannels_0, _listVideoFilters, _listVideoFilters, _optChannels_0);
      ConfigureFocus(_listAudioFilters, "Select the desired audio decoder");
      _listAudioFilters.SetValue(Grid.RowSpanProperty, 5);

      // Besides storing the decoder, a change re-evaluates which channel buttons may take focus.
      _listAudioFilters.OnIndexChanged += delegate(int index) {
        if(setup) { return; }
        AudioDecoderType adt = _audioFilters[_listAudioFilters.SelectedIndex].Type;
        Manager.Core.Config.VideoEngine_DVDAudioPath.Decoder = adt;
        Manager.Core.Config.Touch();
        EnableOptions(adt);
      };
      Host.Children.Add(_listAudioFilters);
      for(int i=0; i<_audioFilters.Count; i++) {
        if(_audioFilters[i].Type == Manager.Core.Config.VideoEngine_DVDAudioPath.Decoder) {
          _listAudioFilters.SelectedIndex = i;
        }
      }
      _listAudioFilters.FocusHelper.Enabled = false;
      // Called directly because the index handler returned early while setup was true.
      EnableOptions(Manager.Core.Config.VideoEngine_DVDAudioPath.Decoder);


      _optChannels_0.Name        = "optChannels_0";
      _optChannels_0.GroupMembers.Add(_optChannels_2_0);
      _optChannels_0.GroupMembers.Add(_optChannels_5_1);
      ConfigureButton(_optChannels_0, 5, 5, "Default");
      ConfigurePeers(_optChannels_0, null, _optChannels_2_0, null, _listAudioFilters, _listAudioFilters, _optChannels_2_0);
      ConfigureFocus(_optChannels_0, "\"Default\" audio via selected output");
      Host.Children.Add(_optChannels_0);
      _optChannels_0.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked) {
        if(setup) { return; }
        Manager.Core.Config.VideoEngine_DVDAudioPath.Channels = 0;
        Manager.Core.Config.Touch();
      };

      _optChannels_2_0.Name      = "optChannels_2_0";
      _optChannels_2_0.GroupMembers.Add(_optChannels_0);
      _optChannels_2_0.GroupMembers.Add(_optChannels_5_1);
      ConfigureButton(_optChannels_2_0, 5, 7, "Stereo (2.0)");
      ConfigurePeers(_optChannels_2_0, _optChannels_0, _optChannels_5_1, null, _listAudioFilters, _optChannels_0, _optChannels_5_1);
      ConfigureFocus(_optChannels_2_0, "Stereo (2.0) mixdown via selected output");
      Host.Children.Add(_optChannels_2_0);
      _optChannels_2_0.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked) {
        if(setup) { return; }
        Manager.Core.Config.VideoEngine_DVDAudioPath.Channels = 2;
        Manager.Core.Config.Touch();
      };

      _optChannels_5_1.Name      = "optChannels_5_1";
      _optChannels_5_1.GroupMembers.Add(_optChannels_0);
      _optChannels_5_1.GroupMembers.Add(_optChannels_2_0);
      ConfigureButton(_optChannels_5_1, 5, 9, "Passthrough (5.1)");
      ConfigurePeers(_optChannels_5_1, _optChannels_2_0, null, null, _listAudioFilters, _optChannels_2_0, _listVideoFilters);
      ConfigureFocus(_optChannels_5_1, "Surround (5.1) passthrough via selected output");
      Host.Children.Add(_optChannels_5_1);
      _optChannels_5_1.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked) {
        if(setup) { return; }
        Manager.Core.Config.VideoEngine_DVDAudioPath.Channels = -6;
        Manager.Core.Config.Touch();
      };

      // Stored channel values map back to buttons: -6 checks 5.1, 2 checks Stereo, and 0 or any
      // other value checks Default.
      switch(Manager.Core.Config.VideoEngine_DVDAudioPath.Channels) {
        case -6: _optChannels_5_1.SetChecked(true); break;
        case 2: _optChannels_2_0.SetChecked(true); break;
        default: _optChannels_0.SetChecked(true); break;
      }


      // Focus manager
      if(_listVideoFilters.FocusHelper.Enabled) {
        FocusMgr.Set(_listVideoFilters);
      } else if(_optChannels_2_0.Checked) {
        FocusMgr.Set(_optChannels_2_0);
      } else if(_optChannels_5_1.Checked) {
        FocusMgr.Set(_optChannels_5_1);
      } else {
        FocusMgr.Set(_optChannels_0);
      }

      // From here on, user changes in any list or button write to the config.
      setup   = false;

      // Apply standard background (must be after control manager is set).
      Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
    }

    /// <summary> 
    /// Configure List Video decoders.
    /// </summary>
    private void ConfigureList_Video(UIDETextList<VideoEntry> list, int rowCount, int column, int row) {
      // Places the list in the dialog grid at the given column and row, sets how many rows it
      // shows and registers it with the focus manager. A null list is ignored.
      if(list == null) { return; }
      list.RowCount = rowCount;
      list.SetValue(Grid.ColumnProperty, column);
      list.SetValue(Grid.RowProperty, row);
      FocusMgr.Add(list);
    }
    /// <summary> 
    /// Configure List Audio decoders.
    /// </summary>
    private void ConfigureList_Audio(UIDETextList<AudioEntry> list, int rowCount, int column, int row) {
      // Same as the video version but also sets a row span of 5, which the constructor then sets
      // again.
      if(list == null) { return; }
      list.RowCount = rowCount;
      list.SetValue(Grid.ColumnProperty, column);
      list.SetValue(Grid.RowProperty, row);
      list.SetValue(Grid.RowSpanProperty, 5);
      FocusMgr.Add(list);
    }

    /// <summary> 
    /// Configure a control that uses the standard focus interface.
    /// </summary>
    /// <remarks> 
    /// See <link>UIDFocusManager</link> for details on focus types.
    /// </remarks>
    private void ConfigureButton(UIDEOptionButton button, int column, int row, string label) {
      // Configure applies the grid position and label. RegisterName registers the Name assigned in
      // the constructor in this control's name scope, which the lists do not go through.
      if(button == null) { return; }
      button.Configure(column, row, label);
      button.RegisterName(button.Name, this);
      FocusMgr.Add(button);
    }

    /// <summary> 
    /// Set the peer controls - North, South, East, West, Previous, Next.
    /// </summary>
    private void ConfigurePeers(
                                        IUIDEFocusable  button, 
                                        IUIDEFocusable  north, 
                                        IUIDEFocusable  south, 
                                        IUIDEFocusable  east, 
                                        IUIDEFocusable  west,
                                        IUIDEFocusable  prev, 
                                        IUIDEFocusable  next) 
    {
      // A null control is skipped; the six peers are handed to SetPeers as they are, nulls
      // included.
      if(button == null) { return; }
      button.FocusHelper.SetPeers(north, south, east, west, prev, next);
    }

    /// <summary> 
    /// Configure control focus.
    /// </summary>
    private void ConfigureFocus(IUIDEFocusable focusable, string message) {
      // Each focus gain replaces the description text, so _txtbDescription shows the message of
      // the control focused last.
      if(focusable == null) { return; }
      focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender) {
        _txtbDescription.Text = message;
      };
    }

    /// <summary> 
    /// Enable the option buttons depending on the selected Audio decoder (default, 2.0, 5.1).
    /// </summary>
    private void EnableOptions(AudioDecoderType adt) {
      // DirectShow and LAVAudio make all three channel buttons focusable. None, Auto, Other and
      // VideoEngine move a checked Stereo or 5.1 choice back to Default and make those two
      // unfocusable, leaving Default as it is. MadVR matches no case, so the buttons keep their
      // current focus state and selection.
      switch(adt) {
        case AudioDecoderType.DirectShow: 
        case AudioDecoderType.LAVAudio: {
          _optChannels_0.FocusHelper.Enabled    = true;
          _optChannels_2_0.FocusHelper.Enabled  = true;
          _optChannels_5_1.FocusHelper.Enabled  = true;
          break;
        }
        case AudioDecoderType.None:     case AudioDecoderType.Auto:     
        case AudioDecoderType.Other:    case AudioDecoderType.VideoEngine: {
          if(_optChannels_2_0.Checked) { _optChannels_0.SetChecked(true); }
          _optChannels_2_0.FocusHelper.Enabled  = false;
          if(_optChannels_5_1.Checked) { _optChannels_0.SetChecked(true); }
          _optChannels_5_1.FocusHelper.Enabled  = false;
          break;
        }
      }
    }
  }
}
