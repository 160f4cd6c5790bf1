/*
 * A setup dialog that edits the Media Player Classic options kept in Manager.Core.Config and
 * writes them into the player's own settings through MPCSettings. The constructor builds the
 * controls in code: two language lists filled from the MPCLanguage enum, three media checkboxes,
 * buttons that open the audio and video sub-dialogs, a reset checkbox and an apply button. Each
 * control is placed in the Host grid, given neighbours for directional focus moves and registered
 * with the shared focus manager. List and checkbox changes write straight into the config. Apply
 * detects the installed player version, copies the config values into MPCSettings, saves them and
 * closes the dialog with either success or the caught error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvotor.AppCtrl.MediaPlayerClassic;
using System.Collections.ObjectModel;
using System.Linq;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.Landarex.Control;

using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    /// <summary>
    /// Interaction logic for UIDSetupVideoMPC.xaml
    /// </summary>
    public partial class UIDSetupVideoMPC : UserControl, IUIDialog, IActionPerformer
    {
        #region Fields

        private UIDialogHelper _helper;
        private UIDialogManager _manager;
	    
	/// <summary>
	/// Shared focus manager that every control is added to; PerformLayout and PerformAction both
	/// forward to it, so controls only navigate and scale once they are added here.
	/// </summary>
	private UIDFocusManager _focusMgr = new UIDFocusManager();
	/// <summary>
	/// Filled once in the constructor with every enum value in declaration order, so list row i
	/// always maps to option i, which the index handlers and the selection loops rely on.
	/// </summary>
	private ObservableCollection<MPCLanguage> _audioLanguageOptions = new ObservableCollection<MPCLanguage>();
	private ObservableCollection<MPCLanguage> _subtitleLanguageOptions = new ObservableCollection<MPCLanguage>();

	private UIDETextList<MPCLanguage> _audioLanguageList = new UIDETextList<MPCLanguage>();
	private UIDETextList<MPCLanguage> _subtitleLanguageList = new UIDETextList<MPCLanguage>();
	
	private UIDECheckBox _cbxPlayDVD = new UIDECheckBox();
	private UIDECheckBox _cbxPlayBD = new UIDECheckBox();
	private UIDECheckBox _cbxPlayFile = new UIDECheckBox();
	private UIDEButton _btnAudio = new UIDEButton();
	private UIDEButton _btnVideo = new UIDEButton();
	private UIDECheckBox _cbxReset = new UIDECheckBox();
	private UIDEButton _btnApply = new UIDEButton();

	private MPCSettings settings = null;
		
	private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Video/MPC");
	public LogLevel _logFilter = LogLevel.Info;

        #endregion

	#region Properties

        public UIDialogHelper Helper { get { return _helper; } }
	
    	/// <summary>
    	/// Sizes below 51 or NaN are ignored; double.Equals is used because it reports NaN as equal
    	/// to NaN, where == would not. For example height 800 and width 1200 give Height 680, Width
    	/// 480, corner radius 20 and border thickness 8.
    	/// </summary>
    	public void PerformLayout(double height, double width)
	{
                if(height.Equals(double.NaN)) return;
                if(width.Equals(double.NaN)) return;
                if(height <= 50) return;
                if(width <= 50) return;

                this.Height = height * 0.85;
                this.Width = width * 0.4;
    
                _border.CornerRadius = new CornerRadius(height / 40);
                _border.BorderThickness = new Thickness(height / 100);
			
		// The original, unscaled sizes are passed on, so the focus manager does its own scaling.
		_focusMgr.PerformLayout(height, width);
	}
	
	public void PerformAction(ActionRequestMessage actionReqMsg)
	{
	    // ConsumeAction runs after every request, whether or not PerformAction matched it to a
	    // control.
	    UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
	    UIDialog.ConsumeAction(actionReqMsg);    
	}

	public UIDialogManager Manager { get { return _manager; } private set { _manager = value; } }
	
	public UIDFocusManager FocusMgr { get { return _focusMgr; } }

	public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
	public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

	#endregion	

	protected void Log(string message, LogLevel level = LogLevel.Debug)
	{
	    // Messages whose level compares below LogFilter are dropped before reaching the default
	    // logger instance.
	    if(level < _logFilter) return;
	    Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
	}

	public UIDSetupVideoMPC(UIDialogManager manager)
	{
	    // Must run first so that Host, _border and _txtbDescription exist before controls are
	    // added to them.
	    this.InitializeComponent();
	    
	    _helper = new UIDialogHelper(this);

	    if(manager == null) throw new ArgumentNullException("manager");

	    this.Manager = manager;

	    // Captured by the checkbox handlers; while it is true, SetChecked can load the stored
	    // states without the handlers writing them straight back to the config. It is cleared only
	    // at the end of the constructor.
	    bool setup = true;

		//
		// UIDETxtLstAudioLanguages
		//

			foreach (MPCLanguage item in Enum.GetValues(typeof(MPCLanguage)).Cast<MPCLanguage>())
			{
				_audioLanguageOptions.Add(item);
			}

			foreach (MPCLanguage item in Enum.GetValues(typeof(MPCLanguage)).Cast<MPCLanguage>())
			{
				_subtitleLanguageOptions.Add(item);
			}
	
			// The list shows the shared options collection, and MPCLanguageConverter turns each
			// enum value into its row text; three rows are visible at once.
			_audioLanguageList.List = new UIListTextFrameworkElement<MPCLanguage>(_audioLanguageOptions);
			_audioLanguageList.ItemConverter = new MPCLanguageConverter();
			_audioLanguageList.RowCount = 3;
               _audioLanguageList.SetValue(Grid.ColumnProperty, 1);
               _audioLanguageList.SetValue(Grid.RowSpanProperty, 5);
               _audioLanguageList.SetValue(Grid.RowProperty, 5);
			// Argument order is north, south, east, west, prev, next: east goes to the files
			// checkbox, prev wraps to the reset checkbox and next moves to the subtitle list.
			ConfigurePeers(_audioLanguageList, null, null, _cbxPlayFile, null, _cbxReset, _subtitleLanguageList);
			ConfigureFocus(_audioLanguageList, "Select the preferred audio language");
			// The handler reads SelectedIndex rather than its index argument and stores the chosen
			// language in the config immediately, without waiting for Apply.
			_audioLanguageList.OnIndexChanged += delegate(int index)
			{
				Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Audio = _audioLanguageOptions[_audioLanguageList.SelectedIndex];
		  	};
		
			// Selects the row whose value matches the stored preference; if several rows were
			// equal, the last one would win.
			for (int i = 0; i < _audioLanguageOptions.Count; i++)
			{
			    if(_audioLanguageOptions[i] == Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Audio)
				    _audioLanguageList.SelectedIndex = i;
			}
			// If nothing matched, the first option is selected so the list never shows an empty
			// selection while the enum has members.
			if (_audioLanguageList.SelectedIndex == -1 && _audioLanguageOptions.Count() > 0)
			{
			    _audioLanguageList.SelectedIndex = 0;
			}
                     Host.Children.Add(_audioLanguageList);

	       FocusMgr.Add(_audioLanguageList);


		//
		// UIDETxtLstSubtitleLanguages
		//

			_subtitleLanguageList.List = new UIListTextFrameworkElement<MPCLanguage>(_subtitleLanguageOptions);
			_subtitleLanguageList.ItemConverter = new MPCLanguageConverter();
			_subtitleLanguageList.RowCount = 3;
               _subtitleLanguageList.SetValue(Grid.ColumnProperty, 1);
               _subtitleLanguageList.SetValue(Grid.RowSpanProperty, 5);
               _subtitleLanguageList.SetValue(Grid.RowProperty, 13);
			ConfigurePeers(_subtitleLanguageList, null, null, _btnAudio, null, _audioLanguageList, _cbxPlayDVD);
			ConfigureFocus(_subtitleLanguageList, "Select the preferred subtitle language");
			_subtitleLanguageList.OnIndexChanged += delegate(int index)
			{
				Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Subtitle = _subtitleLanguageOptions[_subtitleLanguageList.SelectedIndex];
		  	};
		
			for (int i = 0; i < _subtitleLanguageOptions.Count; i++)
			{
			    if(_subtitleLanguageOptions[i] == Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Subtitle)
				    _subtitleLanguageList.SelectedIndex = i;
			}
			if (_subtitleLanguageList.SelectedIndex == -1 && _subtitleLanguageOptions.Count() > 0)
			{
			    _subtitleLanguageList.SelectedIndex = 0;
			}
                     Host.Children.Add(_subtitleLanguageList);

	       FocusMgr.Add(_subtitleLanguageList);

		//
		// UIDECbxPlayDVD
		//
		
			_cbxPlayDVD.Name = "cbxPlayDVD";
			// The name is set first because ConfigureCheckBox registers the control under that
			// name; column 3, row 5 places it beside the audio list.
			ConfigureCheckBox(_cbxPlayDVD, 3, 5, "Use for DVDs");
			ConfigurePeers(_cbxPlayDVD, null, _cbxPlayBD, null, _audioLanguageList, _subtitleLanguageList, _cbxPlayBD);
			ConfigureFocus(_cbxPlayDVD, "Use to play DVDs");
			Host.Children.Add(_cbxPlayDVD);
			_cbxPlayDVD.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
			{
			    if(setup)
				    return;
			    
				Manager.Core.Config.VideoEngine_MPC_PlayDVD = isChecked;
			};
			// Runs while setup is still true, so the handler above returns early and the config
			// value is not rewritten.
			_cbxPlayDVD.SetChecked(Manager.Core.Config.VideoEngine_MPC_PlayDVD);
			_cbxPlayDVD.FocusHelper.Enabled = false;

		//
		// UIDECbxPlayBD
		//
		
			_cbxPlayBD.Name = "cbxPlayBD";
			ConfigureCheckBox(_cbxPlayBD, 3, 7, "Use for BDs");
			ConfigurePeers(_cbxPlayBD, _cbxPlayDVD, _cbxPlayFile, null, _audioLanguageList, _cbxPlayDVD, _cbxPlayFile);
			ConfigureFocus(_cbxPlayBD, "Use to play Blurays");
			Host.Children.Add(_cbxPlayBD);
			_cbxPlayBD.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
			{
			    if(setup)
				    return;
			    
				Manager.Core.Config.VideoEngine_MPC_PlayBD = isChecked;
			};
			_cbxPlayBD.SetChecked(Manager.Core.Config.VideoEngine_MPC_PlayBD);
			_cbxPlayBD.FocusHelper.Enabled = false;

		//
		// UIDECbxPlayFile
		//
		
			_cbxPlayFile.Name = "cbxPlayFile";
			ConfigureCheckBox(_cbxPlayFile, 3, 9, "Use for Files");
			ConfigurePeers(_cbxPlayFile, _cbxPlayBD, _btnAudio, null, _audioLanguageList, _cbxPlayBD, _btnAudio);
			ConfigureFocus(_cbxPlayFile, "Use to play Files");
			Host.Children.Add(_cbxPlayFile);
			_cbxPlayFile.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
			{
			    if(setup)
				    return;
			    
				Manager.Core.Config.VideoEngine_MPC_PlayFile = isChecked;
			};
			_cbxPlayFile.SetChecked(Manager.Core.Config.VideoEngine_MPC_PlayFile);

		//
		// UIDEBtnAudio
		//

			_btnAudio.Name = "btnAudio";
			_btnAudio.Mode = UIDEButton.ButtonMode.LabelSouth;
			ConfigureButton(_btnAudio, 3, 13, "Audio");
			ConfigurePeers(_btnAudio, _cbxPlayFile, _btnVideo, null, _subtitleLanguageList, _cbxPlayFile, _btnVideo);
			ConfigureFocus(_btnAudio, "Configure audio settings");
			Host.Children.Add(_btnAudio);
			// The Audio and Video buttons open sub-dialogs through the manager; their values reach
			// the player only when Apply copies them from the config.
			_btnAudio.OnClick += delegate()
			{
				Manager.Open_Setup_Video_MPC_Audio();
			};

		//
		// UIDEBtnVideo
		//

			_btnVideo.Name = "btnVideo";
			_btnVideo.Mode = UIDEButton.ButtonMode.LabelSouth;
			ConfigureButton(_btnVideo, 3, 15, "Video");
			ConfigurePeers(_btnVideo, _btnAudio, _btnApply, null, _subtitleLanguageList, _btnAudio, _btnApply);
			ConfigureFocus(_btnVideo, "Configure video settings");
			Host.Children.Add(_btnVideo);
			_btnVideo.OnClick += delegate()
			{
				Manager.Open_Setup_Video_MPC_VideoColor();
			};

		//
		// UIDEBtnApply
		//

			_btnApply.Name = "btnApply";
			_btnApply.Mode = UIDEButton.ButtonMode.LabelSouth;
			ConfigureButton(_btnApply, 3, 19, "Apply");
			ConfigurePeers(_btnApply, _btnVideo, null, null, _cbxReset, _btnVideo, _cbxReset);
			ConfigureFocus(_btnApply, "Apply settings to Blu-ray player");
			Host.Children.Add(_btnApply);
			_btnApply.OnClick += delegate()
			{
			        Exception error = null;

			        try
			        {

			            // Auto stands for no detected version here; the warning is shown and the
			            // return inside the try skips the Close calls, so the dialog stays open.
			            MPCVersion version = MPCVersionHelper.AutoDetect();
				
				        if(version == MPCVersion.Auto)
				        {
				            Manager.Core.OverlayManager.Show_Warning("Unable to apply settings", "");
					      return;
				        }
				
				        // This local hides the unused settings field of the same name.
				        MPCSettings settings = new MPCSettings(version);

					      // Defaults are restored before any config value is copied, so the stored
					      // preferences still overwrite the reset values.
					      if(_cbxReset.Checked)
						     settings.ResetDefaults();
					
				        // None is never written, so the player keeps its current language, or its
				        // default after a reset.
				        if(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Audio != MPCLanguage.None)
					        settings.PreferredLanguages_Audio = MPCLanguageHelper.To3LetterString(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Audio);
					
				        if(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Subtitle != MPCLanguage.None)
					   settings.PreferredLanguages_Subtitle = MPCLanguageHelper.To3LetterString(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Subtitle);

		                  // Gain and the four video values are copied unchanged from the config.
		                  settings.Audio_Gain = Manager.Core.Config.VideoEngine_MPC_Audio_Gain;
                                settings.Audio_AutoVolume = Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume;

                                settings.Video_Brightness = Manager.Core.Config.VideoEngine_MPC_Video_Brightness;
                                settings.Video_Contrast = Manager.Core.Config.VideoEngine_MPC_Video_Contrast;
                                settings.Video_Hue = Manager.Core.Config.VideoEngine_MPC_Video_Hue;
                                settings.Video_Saturation = Manager.Core.Config.VideoEngine_MPC_Video_Saturation;

				        settings.Save();
			        }
			        catch(Exception e)
			        {
			            error = e;
			        }

			        // A failure anywhere in detection, reset or save closes the dialog with false
			        // and the exception, so the caller receives the error instead of the dialog
			        // handling it.
			        if(error == null)
			            this.Helper.Close(true, null);
			        else
			            this.Helper.Close(false, error);
			};
			
		//
		// UIDECbxReset
		//

			_cbxReset.Name = "cbxReset";
			ConfigureCheckBox(_cbxReset, 1, 19, "Reset");
			ConfigurePeers(_cbxReset, _subtitleLanguageList, null, _btnApply, null, _btnApply, _audioLanguageList);
			ConfigureFocus(_cbxReset, "Reset settings to default (stability)");
			Host.Children.Add(_cbxReset);

			// Sets initial focus on the audio list, the first control in the focus order.
			this.FocusMgr.Set(_audioLanguageList); // Set default

		setup = false;
		
	    // Applies the dialog skin to the border after all controls have been added.
	    this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
	}

	/// <summary>
	/// The button's Name must already be set, because RegisterName makes it resolvable under that
	/// name in this control's scope; both image URIs default to null.
	/// </summary>
	private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri = null, Uri disabledUri = null)
	{	
	    if(button == null) return;
		button.Configure(column, row, label, enabledUri, disabledUri, null);
		button.RegisterName(button.Name, this);
		this.FocusMgr.Add(button);
	}
	
	private void ConfigureCheckBox(UIDECheckBox checkBox, int column, int row, string label)
	{	
	    if(checkBox == null) return;
		checkBox.Configure(column, row, label);
		checkBox.RegisterName(checkBox.Name, this);
		this.FocusMgr.Add(checkBox);
	}

	/// <summary>
	/// Links a control to its neighbours for arrow moves (north, south, east, west) and for
	/// sequential prev and next moves; a null neighbour is passed on as given.
	/// </summary>
	private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
	{
		if(button == null) return;
		button.FocusHelper.SetPeers(north, south, east, west, prev, next);
	}
	
	/// <summary>
	/// Each control gets its own closure over its message, so gaining focus replaces the
	/// description text with that control's hint.
	/// </summary>
	private void ConfigureFocus(IUIDEFocusable focusable, string message)
	{
		if(focusable == null) return;
		focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
		{
			_txtbDescription.Text = message;
		};
	}

	/// <summary>
	/// Neither selection helper is called by the dialog's own handlers, which index the options
	/// collection directly.
	/// </summary>
	private MPCLanguage SelectAudioLanguage()
	{
	    // This returns Unspecified when the index is -1 or out of range; the indexer throws and the
	    // exception is swallowed.
	    MPCLanguage current = MPCLanguage.Unspecified;
		try
		{
			current = _audioLanguageOptions[_audioLanguageList.SelectedIndex];
		}
		catch { }

		return current;
	}

	private MPCLanguage SelectSubtitleLanguage()
	{
	    // This returns Unspecified when the subtitle index does not point at an option.
	    MPCLanguage current = MPCLanguage.Unspecified;
		try
		{
			current = _subtitleLanguageOptions[_subtitleLanguageList.SelectedIndex];
		}
		catch { }

		return current;
	}

	/// <summary>
	/// Follows the same steps as the Apply handler, but takes the reset choice as an argument,
	/// shows a different warning and copies no video values.
	/// </summary>
	private void ApplySettingsAndClose(bool reset)
	{
	        Exception error = null;

	        try
	        {
	            MPCVersion version = MPCVersionHelper.AutoDetect();
		
		        if(version == MPCVersion.Auto)
		        {
		            Manager.Core.OverlayManager.Show_Warning("Settings not applied", "Engine not found");
			      return;
		        }
		
		        MPCSettings settings = new MPCSettings(version);

			      if(reset)
				     settings.ResetDefaults();
			
		        if(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Audio != MPCLanguage.None)
			        settings.PreferredLanguages_Audio = MPCLanguageHelper.To3LetterString(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Audio);
			
		        if(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Subtitle != MPCLanguage.None)
			        settings.PreferredLanguages_Subtitle = MPCLanguageHelper.To3LetterString(Manager.Core.Config.VideoEngine_MPC_PreferredLanguages_Subtitle);

                           // The stored gain is divided by ten here, so a stored 35 is written as
                           // 3.5, while the Apply handler copies the gain unchanged.
                           settings.Audio_Gain = Manager.Core.Config.VideoEngine_MPC_Audio_Gain / 10.0f;
                           settings.Audio_AutoVolume = Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume;

		        settings.Save();
	        }
	        catch(Exception e)
	        {
	            error = e;
	        }

	        // Closes with success, or with the exception so the caller can report it.
	        if(error == null)
	            this.Helper.Close(true, null);
	        else
	            this.Helper.Close(false, error);
	}

    }
}
