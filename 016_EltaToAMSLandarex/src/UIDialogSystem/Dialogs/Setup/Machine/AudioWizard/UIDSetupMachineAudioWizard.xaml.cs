/*
 * Lets the user pick one audio preset from a wizard configuration and apply it. The constructor
 * copies the configuration's entries into an observable collection, which backs a three-row text
 * list. An Apply button sits beside the list, and focus moves back and forth between the two. The
 * description text follows the list's selection or the focused button. Apply looks up the selected
 * entry again, hands it to the core, and closes the dialog with the core's result.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using EltaTo.AMS;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine.AudioWizard
{
    public partial class UIDSetupMachineAudioWizard : UserControl, IUIDialog, IActionPerformer
    {
        #region "IUIDialog"

            // Dialog API

            private UIDialogHelper _helper = null;

            public UIDialogHelper Helper { get { return _helper; } }

            /// <summary>
            /// Same sizing rules as the other setup dialogs, but at 40% height and 50% width. For
            /// example, 1000 x 1600 gives 400 x 800.
            /// </summary>
            public void PerformLayout(double height, double width)
            {
                if (height.Equals(Double.NaN)) return;
                if (width.Equals(Double.NaN)) return;

                if (height <= 50) return;
                if (width <= 50) return;

                this.Height = height * 0.4;
                this.Width = width * 0.50;

                _border.CornerRadius = new CornerRadius(height / 40);
                _border.BorderThickness = new Thickness(height / 100);

                _focusMgr.PerformLayout(height, width);
            }

            /// <summary>
            /// Input is routed through the shared dialog logic and then always marked consumed.
            /// </summary>
            public void PerformAction(ActionRequestMessage actionReqMsg)
            {
                UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
                UIDialog.ConsumeAction(actionReqMsg);
            }

        #endregion

        ////////////////////////////////////////////////////////////////////////

        #region "Members"

            // Our dialog manager
            private UIDialogManager _manager = null;

            public UIDialogManager Manager {
                get { return _manager; }
                private set { _manager = value; }
            }

             // Our button focus management
            private UIDFocusManager _focusMgr = new UIDFocusManager();

            public UIDFocusManager FocusMgr { get {
                return _focusMgr; } }

            /// <summary>
            /// Holds the dialog's own copy of the configuration entries. SelectEntry indexes this
            /// collection with the list's SelectedIndex, so the two must stay in the same order.
            /// </summary>
            private ObservableCollection<AudioWizardConfigurationEntry> _options =
                new ObservableCollection<AudioWizardConfigurationEntry>();
            private UIDETextList<AudioWizardConfigurationEntry> _list =
                new UIDETextList<AudioWizardConfigurationEntry>();

            private UIDEButton _btnApply = new UIDEButton();

        #endregion

        // LOGGING

        #region "LOGGING"

            private LogMessageSource _logSource = new LogMessageSource(
                @"AMS/Landarex",
                @"Setup/Machine/AudioWizard");

            public LogMessageSource LogSource
            {
                get { return _logSource; }
                set { _logSource = value; }
            }

            public Alvotor.Logging.LogLevel _logFilter =
                Alvotor.Logging.LogLevel.Information;

            public LogLevel LogFilter
            {
                get { return _logFilter; }
                set { _logFilter = value; }
            }

            protected void Log(string message, LogLevel level = LogLevel.Debug)
            {
                if (level < _logFilter)
                    return;

                Logger.GetInstance(0).Log(new LogMessage(
                        _logSource,
                        message,
                        level
                        ));
            }

        #endregion

        public UIDSetupMachineAudioWizard(
            UIDialogManager manager,
            AudioWizardConfiguration config
            )
        {
            // Required to initialize variables
            this.InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");
            Manager = manager;

            // Entries are copied in their original order, so list index n matches
            // config.Entries[n].
            foreach (var e in config.Entries)
                _options.Add(e);

            _list.List = new UIListTextFrameworkElement<AudioWizardConfigurationEntry>(_options);
            // Apply is the list's east, previous and next peer, and the list is the button's west,
            // previous and next peer. Horizontal or sequential moves therefore toggle between the
            // two.
            ConfigurePeers(_list,
                null,
                null,
                _btnApply,
                null,
                _btnApply,
                _btnApply
                );
            // Three rows are visible at a time. The list sits in grid column 1 of row 5, next to
            // Apply in column 3 of the same row.
            _list.RowCount = 3;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 5);
            _list.ItemConverter = new AudioWizardConfigurationEntryConverter();
            // Both a selection change and regaining focus rewrite the description, so the text
            // returns to the selected entry after Apply has shown its own message.
            _list.OnIndexChanged += (int index) =>
                {
                    DisplayDescription();
                    return;
                };
            _list.FocusHelper.OnFocusGained += (IUIDEFocusable sender) =>
                {
                    DisplayDescription();
                    return;
                };
            // The list is added to Host and to the focus manager directly, since ConfigureButton
            // handles only buttons.
            Host.Children.Add(_list);
            FocusMgr.Add(_list);

            _btnApply.Name = "btnApply";
            _btnApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnApply,
                3,
                5,
                "Apply",
                ResourceTool.GetURI(IconIDs.ICON_256_APPLY),
                ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED)
                );
            ConfigurePeers(_btnApply,
                null,
                null,
                null,
                _list,
                _list,
                _list
                );
            ConfigureFocus(_btnApply, "Apply selected audio configuration...");
            // The button is added to Host here because this dialog's ConfigureButton registers the
            // button for focus but does not add it to the grid.
            Host.Children.Add(_btnApply);

            // Applies the preset through the core, which also applies presets asked for by name
            // (Reconfigure_Audio).
            _btnApply.OnClick += () =>
                {
                    // With no valid selection the click does nothing and the dialog stays open.
                    var entry = SelectEntry();
                    if (entry == null) return;

                    // The dialog closes with whatever success value the core returns, so a failed
                    // apply is reported to the caller.
                    Helper.Close(Manager.Core.ApplyAudioWizardEntry(entry), null);

                };

            // Initial focus goes to the list, which fires its focus handler and shows the entry's
            // description or the prompt.
            FocusMgr.Set(_list);
            
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #region "Internals"

        /// <summary>
        /// Any failure while indexing is swallowed and yields null. For example, with three
        /// options, SelectedIndex 1 returns the second entry, while -1 or 3 would be out of range
        /// and return null.
        /// </summary>
        private AudioWizardConfigurationEntry SelectEntry()
        {
            var result = (AudioWizardConfigurationEntry) null;

            try
            {
                result = _options[_list.List.SelectedIndex];
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Shows the selected entry's description, or a prompt to choose one when nothing valid is
        /// selected.
        /// </summary>
        private void DisplayDescription()
        {
            var entry = SelectEntry();
            if (entry != null)
            {
                txtbDescription.Text = entry.Description;
            }
            else
            {
                txtbDescription.Text = @"Please select the desired audio configuration.";
            }
        }

        #region UIDE Helpers

        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null) return;

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable button,
            IUIDEFocusable north, IUIDEFocusable south,
            IUIDEFocusable east, IUIDEFocusable west,
            IUIDEFocusable prev, IUIDEFocusable next
            )
        {
            if (button == null) return;

            button.FocusHelper.SetPeers(
                north, south,
                east, west,
                prev, next
                );
        }

        /// <summary>
        /// Only the focus-gained event is hooked. Text shown by the button therefore stays until
        /// something else, such as the list, writes over it.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null) return;

            focusable.FocusHelper.OnFocusGained += (IUIDEFocusable sender) =>
            {
                txtbDescription.Text = message;
            };
        }

        #endregion

        #endregion
    }
}
