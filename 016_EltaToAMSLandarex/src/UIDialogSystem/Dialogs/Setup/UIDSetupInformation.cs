/*
 * A setup screen that shows version, remote-support IDs, IPv4 and MAC addresses, environment facts
 * and assembly lists in a scrollable grid, and writes the same facts to the log on a background
 * thread. The constructor builds the grid once through CreateInfoDisplay, whose AddSection,
 * AddItem and AddAssembly calls each append one star-height row. It then wraps the grid in the
 * scroll viewer, wires Up and Down buttons that scroll it one line per click, and starts the
 * logging worker. PerformLayout scales the dialog and the grid to the host size. PerformAction
 * offers input to the dialog helper and focus manager before the scroller.
 */
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.ComponentModel;
	using Microsoft.Win32;
	using Alvotor.Logging;
	using Alvotor.Sockets;
	using Alvotor.Utilities;
	using EltaTo.AMS.ClientTools.Resources;
	using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
	using EltaTo.AMS.Landarex.UIDialogSystem.Elements.Scroller;
	using IconIDs = EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs;

	/// <summary>
	/// Interaction logic for UIDSetupInformation.xaml
	/// </summary>
	public partial class UIDSetupInformation : UserControl, IUIDialog, EltaTo.AMS.Landarex.Control.IActionPerformer
	{
		/// <summary>
		/// Created in the constructor and handed to UIDialog.PerformAction so shared dialog
		/// handling can act on this control.
		/// </summary>
		private UIDialogHelper _helper;

		public UIDSetupInformation()
		{
			InitializeComponent();

			this._helper = new UIDialogHelper(this);

			AssemblyTool _asmTool = new AssemblyTool(null);
			
			this._txtbCopyright.Text = _asmTool.Copyright;
				
			// Built once here, so addresses and loaded assemblies are a snapshot taken at
			// construction; PerformLayout later sizes this grid from its row count.
			this._informationGrid = this.CreateInfoDisplay(_asmTool);
			// Compose the infoScroll.
			this._infoScroll.Name = "infoScroll";
			this._infoScroll.ScrollContent = this._informationGrid;
			this._infoScroll.RegisterName(this._infoScroll.Name, this);
			// Add to host.
			this.InformationHost.Children.Add(this._infoScroll);

			// Compose the buttonDown.
			this._buttonDown.Name = "btnDown";
			this._buttonDown.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			// Placed at column 2, row 1 of the Host grid; the row span of 2 is applied after
			// configuration.
			this.ConfigureButton(this._buttonDown
				, 2
				, 1
				, "Down"
				, ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED)
				, ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED));
			// The arguments run north, south, east, west, prev, next. North and south stay null,
			// and every other move leads to Up, so horizontal and sequential navigation toggles
			// between the two buttons.
			this.ConfigurePeers(this._buttonDown
				, null
				, null
				, this._buttonUp
				, this._buttonUp
				, this._buttonUp
				, this._buttonUp);
			this._buttonDown.SetValue(Grid.RowSpanProperty, 2);
			// Each click scrolls the information grid by one line.
			this._buttonDown.OnClick += new UIDEButton.ClickDelegate(delegate
				{
					this._infoScroll.LineDown();
				});

			this._buttonUp.Name = "btnUp";
			this._buttonUp.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			this.ConfigureButton(this._buttonUp
				, 3
				, 1
				, "Up"
				, ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED)
				, ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED));
			// Mirrors Down's peers so navigation from Up always returns to Down.
			this.ConfigurePeers(this._buttonUp
				, null
				, null
				, this._buttonDown
				, this._buttonDown
				, this._buttonDown
				, this._buttonDown);
			this._buttonUp.SetValue(Grid.RowSpanProperty, 2);
			this._buttonUp.OnClick += new UIDEButton.ClickDelegate(delegate
				{
					this._infoScroll.LineUp();
				});

			// Set default focus.
			this.FocusMgr.Set(this._buttonDown);

			// Launch the system state logger.
			BackgroundWorker infoLogger = new BackgroundWorker();
			// No RunWorkerCompleted handler is attached, so an exception thrown inside
			// infoLogger_DoWork ends the logging and is kept only in the worker's completion
			// arguments.
			infoLogger.DoWork += new DoWorkEventHandler(this.infoLogger_DoWork);
			// The same AssemblyTool used for the display is passed as the worker argument.
			infoLogger.RunWorkerAsync(_asmTool);
		}

		#region IUIDialog
			
		public UIDialogHelper Helper
		{
			get { return this._helper; }
		}

		/// <summary>
		/// Double.Equals treats NaN as equal to NaN, unlike ==, so these checks catch unset sizes.
		/// Example: height 1000 and width 1600 give an 800 by 1280 dialog, corner radius 25 and
		/// border thickness 10.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
			// Test of design status.
			if (height.Equals(Double.NaN)) { return; }
			if (width.Equals(Double.NaN)) { return; }
			if (height <= 50) { return; }
			if (width <= 50) { return; }
			//
			this.Height = height * 0.8;
			this.Width = width * 0.8;

			this._border.CornerRadius = new CornerRadius(height / 40);
			this._border.BorderThickness = new Thickness(height / 100);
			// Each row gets height/20: with 30 rows and height 1000 the grid is 1500 tall, taller
			// than the dialog, which is why it sits in the scroller.
			this._informationGrid.Height = this._informationGrid.RowDefinitions.Count * height / 20;
			this._focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(EltaTo.AMS.Landarex.Control.ActionRequestMessage actionReqMsg)
		{
			// The scroller only sees requests the helper and focus manager left unhandled;
			// ConsumeAction then runs whether or not the scroller handled them.
			UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
			if (actionReqMsg.Handled) { return; }
            this._infoScroll.PerformAction(actionReqMsg);
			UIDialog.ConsumeAction(actionReqMsg);
		}

		/// <summary>
		/// Returns the dialog focused manager.
		/// </summary>
		public UIDFocusManager FocusMgr
		{
			get { return this._focusMgr; }
		}

		#endregion

		#region Logging

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Information");

		public LogMessageSource LogSource
		{
			get { return this._logSource; }
			set { this._logSource = value; }
		}

		/// <summary>
		/// The default filter is NONE.
		/// </summary>
		public LogLevel _logFilter = LogLevel.NONE;
		public LogLevel LogFilter
		{
			get { return this._logFilter; }
			set { this._logFilter = value; }
		}

		protected void Log(string message, LogLevel level = LogLevel.NONE)
		{
			// Only levels strictly below the filter are dropped. With the default level and filter
			// both NONE, a plain Log call passes.
			if (level < this._logFilter) { return; }
			// Also called from the worker thread, through the default logger instance.
			Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(this._logSource, message, level));
		}

		#endregion

		#region Layout

		private UIDFocusManager _focusMgr = new UIDFocusManager();

		private Grid _informationGrid;

		private UIDEButton _buttonDown = new UIDEButton();
		private UIDEButton _buttonUp = new UIDEButton();
		private UIDEScrollViewer _infoScroll = new UIDEScrollViewer();

		/// <summary>
		/// A null button is ignored. Otherwise the button is configured, registered by name in this
		/// scope, added to Host and then to the focus manager.
		/// </summary>
		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			if (button == null) { return; }
			// Configure the button.
			button.Configure(column, row, label, enabledUri, disabledUri, null);
			// Register the button.
			button.RegisterName(button.Name, this);
			// Add the button to the host.
			this.Host.Children.Add(button);
			// Add the button to the focus manager.
			this.FocusMgr.Add(button);
		}

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			// Only the button itself is null-checked; null peers are passed on to SetPeers.
			if (button == null) { return; }
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		private Grid CreateInfoDisplay(AssemblyTool _assemblyTool)
		{
			Grid grid = new Grid();
			// Column widths are 10:1:40. Column 0 holds labels, column 1 is a gap and column 2
			// holds values; labels get about 10/51 of the width.
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Star) });

			// Assembly
			this.AddItem(grid, "Version", _assemblyTool.Version);

			// Empty line.
			this.AddItem(grid, "", "");

			// Team viewer id
			this.AddSection(grid, "Remote Support");

			// The Version7 key and the root TeamViewer key are read independently, so zero, one or
			// two Address rows may appear.
			try
			{
				using (RegistryKey key_V7 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TeamViewer\Version7"))
				{
					// OpenSubKey returns null when the key is absent, and the unboxing cast needs
					// an int value. Either failure throws and is swallowed, leaving the row out.
					// The format turns 12345 into "000-012-345".
					int id = (int) key_V7.GetValue("ClientID");
					this.AddItem(grid, "Address", "TV7-" + id.ToString("000-000-000"));
				}
			}
			catch { }

			try
			{
				using (RegistryKey key_V = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TeamViewer"))
				{
					int id = (int)key_V.GetValue("ClientID");
					this.AddItem(grid, "Address", "TV-" + id.ToString("000-000-000"));
				}
			}
			catch { }

			// Empty line.
			this.AddSection(grid, "");

			// Unicast IPv4 Address
			this.AddSection(grid, "Address(es)");

			// Distinct removes repeats using IPAddress value equality.
			foreach (IPAddress ip in NicTool.GetAllUnicastIPAddressesIPv4(true, true, false).Distinct().ToArray())
			{
				if (!string.IsNullOrWhiteSpace(ip.ToString()))
				{
					this.AddItem(grid, "IP", ip.ToString());
				}
			}

			// MAC Address
			foreach (PhysicalAddress mac in NicTool.GetAllMacAddresses().Distinct().ToArray())
			{
				// Addresses whose text is blank, such as an empty physical address, get no row.
				if (!string.IsNullOrWhiteSpace(mac.ToString()))
				{
					this.AddItem(grid, "MAC", mac.ToString());
				}
			}

			// Empty line.
			this.AddSection(grid, "");

			// Details
			this.AddSection(grid, "Details");
			// Reused for the user line and for the OS line.
			System.Text.StringBuilder stringBuilder;

			// Assembly
			this.AddItem(grid, "Assembly", _assemblyTool.Title);
			this.AddItem(grid, "Product", _assemblyTool.Product);

			// Environment - User
			stringBuilder = new System.Text.StringBuilder(Environment.UserName);
			if (Environment.UserInteractive) { stringBuilder.Append(" (interactive)"); }
			// Example row: domain CORP, machine PC1 and interactive user op give "CORP / PC1 / op
			// (interactive)".
			this.AddItem(grid, "D / M / U", Environment.UserDomainName + " / " + Environment.MachineName + " / " + stringBuilder.ToString());

			// Environment - OS
			var os = Environment.OSVersion.Platform.ToString();
			stringBuilder = new System.Text.StringBuilder(os);
			if (Environment.Is64BitOperatingSystem) { stringBuilder.Append(" (64-bit)"); }
			else { stringBuilder.Append(" (32-bit)"); }
			this.AddItem(grid, "System", stringBuilder.ToString());
			this.AddItem(grid, "OS", Environment.OSVersion.Version.ToString());
			this.AddItem(grid, "Processors", Environment.ProcessorCount.ToString());
			this.AddItem(grid, "CLR Version", Environment.Version.ToString());
			this.AddItem(grid, "Page Size", Environment.SystemPageSize.ToString());
			// Raw byte count of the process working set when the dialog was built.
			this.AddItem(grid, "Working Set", Environment.WorkingSet.ToString());

			// Empty line.
			this.AddSection(grid, "");

			// Reference assemblies
			this.AddSection(grid, "Referenced Assemblies");

			// Sorted by simple name with string.CompareTo, which is culture-sensitive.
			var refAssemblies = new List<AssemblyName>(_assemblyTool.Asm.GetReferencedAssemblies());
			refAssemblies.Sort(delegate(AssemblyName x, AssemblyName y)
				{
					return x.Name.CompareTo(y.Name);
				});
			foreach (AssemblyName refAsm in refAssemblies)
			{
				this.AddAssembly(grid, refAsm.Name, refAsm.Version.ToString());
			}

			// Empty line.
			this.AddSection(grid, "");

			// Info assemblies
			this.AddSection(grid, "All Used Assemblies");

			// Lists every assembly loaded in the current AppDomain at this moment, including ones
			// loaded after startup.
			var assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			assemblies.Sort(delegate(Assembly x, Assembly y)
				{
					return x.GetName().Name.CompareTo(y.GetName().Name);
				});
			foreach (Assembly asm in assemblies)
			{
				AssemblyName asmName = asm.GetName();
				this.AddAssembly(grid, asmName.Name, asmName.Version.ToString());
			}
			return grid;
		}

		/// <summary>
		/// The Viewbox scales the text to its grid cell. Right alignment keeps labels flush against
		/// the gap column.
		/// </summary>
		private Viewbox CreateText(string text, System.Windows.Media.Color color, bool right)
		{
			TextBlock tb = new TextBlock();
			tb.Foreground = new SolidColorBrush(color);
			tb.Text = text;
			Viewbox vb = new Viewbox();
			if (right) { vb.HorizontalAlignment = HorizontalAlignment.Right; }
			else { vb.HorizontalAlignment = HorizontalAlignment.Left; }
			vb.VerticalAlignment = VerticalAlignment.Stretch;
			vb.Child = tb;
			return vb;
		}

		/// <summary>
		/// Spans all three columns. An empty title gives a blank spacer row.
		/// </summary>
		private void AddSection(Grid grid, string title)
		{
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			Viewbox vb = this.CreateText(title, Colors.White, false);
			vb.SetValue(Grid.ColumnProperty, 0);
			// The row index is Count - 1, so the RowDefinition must be added first; each call
			// appends exactly one row.
			vb.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);
			vb.SetValue(Grid.ColumnSpanProperty, 3);

			grid.Children.Add(vb);
		}

		/// <summary>
		/// Gray, right-aligned label in column 0 and white, left-aligned value in column 2.
		/// </summary>
		private void AddItem(Grid grid, string label, string value)
		{
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			Viewbox vb = this.CreateText(label, Colors.Gray, true);
			vb.SetValue(Grid.ColumnProperty, 0);
			vb.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);

			grid.Children.Add(vb);

			vb = this.CreateText(value, Colors.White, false);
			vb.SetValue(Grid.ColumnProperty, 2);
			vb.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);

			grid.Children.Add(vb);
		}

		/// <summary>
		/// Reverses the colour roles of AddItem: the white version sits right-aligned in column 0
		/// and the gray name sits in column 2.
		/// </summary>
		private void AddAssembly(Grid grid, string name, string version)
		{
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			Viewbox vb = this.CreateText(version, Colors.White, true);
			vb.SetValue(Grid.ColumnProperty, 0);
			vb.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);

			grid.Children.Add(vb);

			vb = this.CreateText(name, Colors.Gray, false);
			vb.SetValue(Grid.ColumnProperty, 2);
			vb.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);

			grid.Children.Add(vb);
		}

		#endregion

		#region Background worker

		/// <summary>
		/// Runs on a worker thread and repeats the facts gathered by CreateInfoDisplay as log
		/// lines. Only the Version7 TeamViewer key is read here.
		/// </summary>
		private void infoLogger_DoWork(object sender, DoWorkEventArgs e)
		{
			AssemblyTool assemblyTool = e.Argument as AssemblyTool;
			// The as-cast gives null for any other argument type, and then nothing is logged.
			if (assemblyTool == null) { return; }

			// Log assembly    
			this.Log("Assembly = " + assemblyTool.Title);
			this.Log("Product = " + assemblyTool.Product);
			this.Log("Version = " + assemblyTool.Version);

			// Log environment.
			System.Text.StringBuilder stringBuilder;
			// Environment - User
			stringBuilder = new System.Text.StringBuilder(Environment.UserName);
			if (Environment.UserInteractive) { stringBuilder.Append(" (interactive)"); }
			this.Log("D / M / U = " + Environment.UserDomainName + " / " + Environment.MachineName + " / " + stringBuilder.ToString());

			var os = Environment.OSVersion.Platform;
			stringBuilder = new System.Text.StringBuilder(os.ToString());
			if (Environment.Is64BitOperatingSystem) { stringBuilder.Append(" (64-bit)"); }
			else { stringBuilder.Append(" (32-bit)"); }
			this.Log("System = " + stringBuilder.ToString());

			this.Log("OS = " + Environment.OSVersion.Version.ToString());
			this.Log("Processors " + Environment.ProcessorCount.ToString());
			this.Log("CLR Version = " + Environment.Version.ToString());
			this.Log("Page Size = " + Environment.SystemPageSize.ToString());
			this.Log("Working Set = " + Environment.WorkingSet.ToString());

			// Address(es)
			foreach (IPAddress ip in NicTool.GetAllUnicastIPAddressesIPv4(true, true, false).Distinct().ToArray())
			{
				if (!string.IsNullOrWhiteSpace(ip.ToString()))
				{
					this.Log("IP = " + ip.ToString());
				}
			}

			// MAC Address
			foreach (PhysicalAddress mac in NicTool.GetAllMacAddresses().Distinct().ToArray())
			{
				if (!string.IsNullOrWhiteSpace(mac.ToString()))
				{
					this.Log("MAC = " + mac.ToString());
				}
			}

			// A missing key or a non-int value throws and is swallowed, as in the display code.
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TeamViewer\Version7"))
				{
					int id = (int)key.GetValue("ClientID");
					this.Log("Remote Support Address = TV7-" + id.ToString("000-000-000"));
				}
			}
			catch { }

			// Log assemblies
			var refAssemblies = new List<AssemblyName>(assemblyTool.Asm.GetReferencedAssemblies());
			refAssemblies.Sort(delegate(AssemblyName x, AssemblyName y)
				{
					return x.Name.CompareTo(y.Name);
				});
			foreach (AssemblyName refAsm in refAssemblies)
			{
				// Logged as "Ref Asm = version - name", version first, matching the column order
				// of AddAssembly.
				this.Log("Ref Asm = " + refAsm.Version.ToString() + " - " + refAsm.Name);
			}

			// Taken later than the display's list, so assemblies loaded in between can appear here
			// but not on screen.
			var assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			assemblies.Sort(delegate(Assembly x, Assembly y)
				{
					return x.GetName().Name.CompareTo(y.GetName().Name);
				});
			foreach (Assembly asm in assemblies)
			{
				AssemblyName asmName = asm.GetName();
				this.Log("Used Asm = " + asmName.Version.ToString() + " - " + asmName.Name);
			}
		}

		#endregion
	}
}
