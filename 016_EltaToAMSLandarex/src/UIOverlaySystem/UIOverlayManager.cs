/*
 * Shows and hides small fading notice panels in the top-right of a host panel. NewOverlay creates
 * a named overlay and records it in _overlays, FindOverlay looks one up by exact type and name,
 * ShowOverlay adds it to Host and fades its opacity in, and CloseOverlay drops it from the list
 * and removes it from Host once the fade-out ends. The status Show_ methods use a fixed name (one
 * per metadata type for loading), so a second call either does nothing or updates the existing
 * overlay, while the user notice and warning methods create a new overlay each time. Overlay
 * height follows a tenth of the host height.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Reflection;


namespace EltaTo.AMS.Landarex.UIOverlaySystem {
	public partial class UIOverlayManager : UserControl {
		/// <summary>
		/// Fade durations and default auto-close delays; the timeouts are the defaults the notice
		/// and warning overloads pass on.
		/// </summary>
		private TimeSpan _showTimeSpan = TimeSpan.FromMilliseconds(100);
		private TimeSpan _hideTimeSpan = TimeSpan.FromMilliseconds(100);
		private TimeSpan _noticeTimeout = TimeSpan.FromSeconds(10);
		private TimeSpan _warningTimeout = TimeSpan.FromSeconds(10);
		public TimeSpan ShowTimeSpan {
			get { return _showTimeSpan; }
			set { _showTimeSpan = value; }
		}
		public TimeSpan HideTimeSpan {
			get { return _hideTimeSpan; }
			set { _hideTimeSpan = value; }
		}
		public TimeSpan NoticeTimeout {
			get { return _noticeTimeout; }
			set { _noticeTimeout = value; }
		}
		public TimeSpan WarningTimeout {
			get { return _warningTimeout; }
			set { _warningTimeout = value; }
		}

		/// <summary>
		/// Overlays currently shown or fading in, guarded by locking the list itself; membership is
		/// what lets CloseOverlay act only once per overlay.
		/// </summary>
		private List<UserControl> _overlays = new List<UserControl>();
		/// <summary>
		/// Adds itself to the given panel, so construction alone places it in that layout; a null
		/// container throws.
		/// </summary>
		public UIOverlayManager(Panel container) {
			InitializeComponent();
			if (container == null) { throw new ArgumentNullException("Container required to host UIOverlayManager"); }
			container.Children.Add(this);
		}
		/// <summary>
		/// Yields names from Overlay_1000 through Overlay_9998, since the upper bound of
		/// Random.Next is exclusive.
		/// </summary>
		private string GetRandomName(string prefix) {
			Random rng = new Random();
			return prefix + "_" + rng.Next(1000, 9999).ToString();
		}
		/// <summary>
		/// Creates and tracks an overlay but does not display it; ShowOverlay must follow. An
		/// IUIOverlay's close request is routed to CloseOverlay, and the initial height is a tenth
		/// of the host's current height, matching Host_SizeChanged.
		/// </summary>
		protected T NewOverlay<T>(string name) where T:UserControl, new() {
			UserControl overlay = new T();

			if (string.IsNullOrWhiteSpace(name)) {
				overlay.Name = GetRandomName("Overlay");
			} else {
				overlay.Name = name;
			}

			lock (_overlays) {
				_overlays.Add(overlay);
				if (overlay is IUIOverlay) {
					(overlay as IUIOverlay).Helper.OnCloseRequested += delegate (IUIOverlay sender) {
						CloseOverlay(overlay);
					};
				}
			}

			overlay.VerticalAlignment = VerticalAlignment.Top;
			overlay.HorizontalAlignment = HorizontalAlignment.Right;

			overlay.Height = Host.ActualHeight / 10;
			return (T)overlay;
		}
		/// <summary>
		/// Matches the exact runtime type, not subclasses, and searches newest first; returns null
		/// when nothing matches.
		/// </summary>
		protected T FindOverlay<T>(string name) where T : UserControl {
			lock (_overlays) {
				for (int i = _overlays.Count - 1; i >= 0; i--) {
					if(_overlays[i].GetType().Equals(typeof(T)) && _overlays[i].Name.Equals(name)) {
						return (T)_overlays[i];
					}	
				}
			}
			return null;
		}

		/// <summary>
		/// Fails for a null or blank-named overlay because the fade targets it by name. Each
		/// overlay gets its own NameScope holding only itself, so Storyboard.SetTargetName resolves
		/// when the storyboard begins on that overlay. An overlay not created by NewOverlay is
		/// added to the list here.
		/// </summary>
		bool ShowOverlay(UserControl overlay) {
			if (overlay == null) { return false; }
			if (string.IsNullOrWhiteSpace(overlay.Name)) { return false; }

			lock (_overlays) {
				if (!_overlays.Contains(overlay)) { _overlays.Add(overlay); }
			}

			// Hidden while attached and registered, then made visible just before the fade starts
			// from opacity 0.
			overlay.Visibility = Visibility.Hidden;

			Host.Children.Add(overlay);
			NameScope.SetNameScope(overlay, new NameScope());
			overlay.RegisterName(overlay.Name, overlay);

			var animation = new DoubleAnimation() {
				From = 0.0,
				To = 1.0,
				Duration = this.ShowTimeSpan
			};

			var storyboard = new Storyboard() {
				Children = { animation }
			};

			storyboard.Completed += delegate (object sender, EventArgs e) {
			};

			Storyboard.SetTargetName(animation, overlay.Name);
			Storyboard.SetTargetProperty(animation, new PropertyPath(UserControl.OpacityProperty));

			overlay.Visibility = Visibility.Visible;
			storyboard.Begin(overlay);
			return true;
		}
		/// <summary>
		/// Auto-close is cancelled even for an untracked overlay. The membership check stops a
		/// second close of the same overlay from starting another fade; removal from Host, the name
		/// and the NameScope happen only after the fade-out completes, so the overlay stays visible
		/// during it.
		/// </summary>
		protected void CloseOverlay(UserControl overlay) {
			if (overlay == null) { return; }
			if (overlay is IUIOverlay) {
				(overlay as IUIOverlay).Helper.CancelAutoClose();
			}
			if (!_overlays.Contains(overlay)) { return; }
			lock (_overlays) {
				_overlays.Remove(overlay);
			}

			var animation = new DoubleAnimation() {
				From = 1.0,
				To = 0.0,
				Duration = this.HideTimeSpan
			};

			var storyboard = new Storyboard() {
				Children = { animation }
			};

			storyboard.Completed += delegate (object sender, EventArgs e) {
				overlay.Visibility = Visibility.Hidden;
				Host.Children.Remove(overlay);

				overlay.UnregisterName(overlay.Name);
				NameScope.SetNameScope(overlay, null);
			};

			Storyboard.SetTargetName(animation, overlay.Name);
			Storyboard.SetTargetProperty(animation, new PropertyPath(UserControl.OpacityProperty));

			storyboard.Begin(overlay);
		}
		/// <summary>
		/// Walks Host's children from the end; CloseOverlay removes them only after the fade, and
		/// children not tracked in _overlays are skipped by its membership check.
		/// </summary>
		public void CloseAll() {
			for (int i = Host.Children.Count - 1; i >= 0; i--) {
				UserControl overlay = Host.Children[i] as UserControl;
				if (overlay != null) {
					CloseOverlay(overlay);
				}
			}
		}
		/// <summary>
		/// An overlay that is not a UserControl becomes null through the as cast, which
		/// CloseOverlay ignores.
		/// </summary>
		public void Close(IUIOverlay overlay) {
			if (overlay == null) { return; }
			CloseOverlay(overlay as UserControl);
		}

		/// <summary>
		/// Does nothing while the overlay is already shown. Detail is "Missing" for a null license,
		/// "Not yet aquired" when the license has the component but none of the audio, image or
		/// video modes, and otherwise the license condition's text.
		/// </summary>
		public void Show_LicenseProblematic(IWS.Licensing.License license) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("LicenseProblematic");
			if (overlay != null) { return; }
			overlay = NewOverlay<UIOverlay_Type2>("LicenseProblematic");
			overlay.Text = "Licensing Issue";
			if (license == null) {
				overlay.Detail = "Missing";
			} else if(license.Feature_HasComponent_Landarex && !license.Feature_HasMode_Audio && !license.Feature_HasMode_Image && !license.Feature_HasMode_Video) {
				overlay.Detail = "Not yet aquired";
			} else {
				overlay.Detail = license.Condition.ToString();
			}
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_AGT_ACTION_FAIL);
			ShowOverlay(overlay);
		}
		public void Close_LicenseProblematic() {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("LicenseProblematic");
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}
		public void Show_ServerUnavailable() {
			UIOverlay_Type1 overlay = FindOverlay<UIOverlay_Type1>("ServerUnavailable");
			if (overlay != null) { return; }
			overlay = NewOverlay<UIOverlay_Type1>("ServerUnavailable");
			overlay.Text = "Server unavailable";
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_AGT_ACTION_FAIL);
			ShowOverlay(overlay);
		}
		public void Close_ServerUnavailable() {
			UIOverlay_Type1 overlay = FindOverlay<UIOverlay_Type1>("ServerUnavailable");
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}
		public void Show_NetworkInterfaceConfiguring() {
			UIOverlay_Type1 overlay = FindOverlay<UIOverlay_Type1>("ConfiguringNetworkInterface");
			if (overlay != null) { return; }
			overlay = NewOverlay<UIOverlay_Type1>("ConfiguringNetworkInterface");
			overlay.Text = "Configuring interface...";
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_AGT_RELOAD);
			ShowOverlay(overlay);
		}
		public void Close_NetworkInterfaceConfiguring() {
			UIOverlay_Type1 overlay = FindOverlay<UIOverlay_Type1>("ConfiguringNetworkInterface");
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}

		public void Show_ParentalRestrictionLifted(int expirationInMinutes) { Show_ParentalRestrictionLifted(expirationInMinutes, this.NoticeTimeout); }
		/// <summary>
		/// An existing overlay is left untouched, so a later call cannot switch it between lifted
		/// and reinstated; an expiration of 0 or less shows the reinstated text.
		/// </summary>
		void Show_ParentalRestrictionLifted(int expirationInMinutes, TimeSpan closeAfter) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ParentalRestrictionLifted");
			if (overlay != null) { return; }
			overlay = NewOverlay<UIOverlay_Type2>("ParentalRestrictionLifted");
			if (expirationInMinutes > 0) {
				overlay.Text = "Restriction lifted...";
				overlay.Detail = "Expires in " + expirationInMinutes.ToString() + " minutes...";
			}else{
				overlay.Text = "Restriction reinstated";
				overlay.Detail = "";
			}
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_RATINGS_UNLOCK);
			if (overlay != null) { overlay.Helper.SetAutoClose(closeAfter); }
			ShowOverlay(overlay);
		}

		/// <summary>
		/// One overlay per metadata type, and metadataType must not be null since Equals is called
		/// on it. A repeat call replaces Detail with the progress and passes closeAfter to
		/// SetAutoClose again; the first call shows "Please be patient" and ignores progress. Type
		/// names match case-insensitively.
		/// </summary>
		public void Show_LoadingMetadata(string metadataType, TimeSpan closeAfter, int progress) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("LoadingMetadata_"+metadataType);
			if (overlay != null) {
				// This will override any pre-existing overlays
				overlay.Detail = progress.ToString() + "% complete";
				if (overlay != null) { overlay.Helper.SetAutoClose(closeAfter); }
				return;
			}
			overlay = NewOverlay<UIOverlay_Type2>("LoadingMetadata_" + metadataType);
			overlay.Text = "Loading metadata...";
			if (metadataType.Equals("VSeries", StringComparison.OrdinalIgnoreCase)) {
				overlay.Text = "Loading series metadata...";
			} else if (metadataType.Equals("VMedium", StringComparison.OrdinalIgnoreCase)) {
				overlay.Text = "Loading disc metadata...";
			}
			overlay.Detail = "Please be patient";
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_AGT_RELOAD);
			if (overlay != null) { overlay.Helper.SetAutoClose(closeAfter); }
			ShowOverlay(overlay);
		}
		public void Close_LoadingMetadata(string metadataType) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("LoadingMetadata_" + metadataType);
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}

		/// <summary>
		/// Notice and warning differ only in the auto-close delay passed on.
		/// </summary>
		public void Show_ImportingVideoDisc_Notice(string msg, double progress) {
			Show_ImportingVideoDisc(msg, progress, this.NoticeTimeout);
		}
		public void Show_ImportingVideoDisc_Warning(string msg, double progress) {
			Show_ImportingVideoDisc(msg, progress, this.WarningTimeout);
		}
		/// <summary>
		/// A repeat call divides progress by 100 and shows two decimals, so 4550 becomes "45.50%
		/// complete"; a non-empty msg replaces that text. The first call only sets title and icon:
		/// msg, progress and closeAfter are ignored and no auto-close is set.
		/// </summary>
		void Show_ImportingVideoDisc(string msg, double progress, TimeSpan closeAfter) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ImportingVideoDisc");
			if (overlay != null) {
				// This will override any pre-existing overlays
				string progressText = string.Format("{0:0.00}", progress/100);
				overlay.Detail = progressText + "% complete";
				if (!string.IsNullOrEmpty(msg)) {
					overlay.Detail = msg;
				}
				if (overlay != null) { overlay.Helper.SetAutoClose(closeAfter); }
				return;
			}
			overlay = NewOverlay<UIOverlay_Type2>("ImportingVideoDisc");
			overlay.Text = "Importing Disc";
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_DISC_GOLD);
			ShowOverlay(overlay);
		}
		public void Close_ImportingVideoDisc() {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ImportingVideoDisc");
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}

		/// <summary>
		/// A repeat call shows either title and msg with the normal icon, or the title plus "
		/// Error" with error.Message and the fail icon; a null closeAfter leaves auto-close
		/// unchanged. The first call ignores error and closeAfter.
		/// </summary>
		public void Show_ManagingAnyDVD(
			string title,
			string msg,
			Exception error,
			TimeSpan? closeAfter
		) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ManagingAnyDVD");
			if (overlay != null) {
				// This will override any pre-existing overlays
				

				if(error == null) {
					overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ANYDVD);
					overlay.Text = title;
					overlay.Detail = msg;
				} else {
					overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ANYDVD_FAIL);
					overlay.Text = title+" Error";
					overlay.Detail = error.Message;
				}
				if (overlay != null && closeAfter != null) { overlay.Helper.SetAutoClose((TimeSpan)closeAfter); }
				return;
			}
			overlay = NewOverlay<UIOverlay_Type2>("ManagingAnyDVD");
			overlay.Text = title;
			overlay.Detail = msg;
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ANYDVD);
			ShowOverlay(overlay);
		}
		public void Close_ManagingAnyDVD() {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ManagingAnyDVD");
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}

		/// <summary>
		/// Follows the same first-call and repeat-call rules as the method above, with its own name
		/// and icons.
		/// </summary>
		public void Show_ManagingPasskey(
			string title,
			string msg,
			Exception error,
			TimeSpan? closeAfter
		) {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ManagingPasskey");
			if (overlay != null) {
				// This will override any pre-existing overlays


				if (error == null) {
					overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_PASSKEY);
					overlay.Text = title;
					overlay.Detail = msg;
				} else {
					overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_PASSKEY_FAIL);
					overlay.Text = title + " Error";
					overlay.Detail = error.Message;
				}
				if (overlay != null && closeAfter != null) { overlay.Helper.SetAutoClose((TimeSpan)closeAfter); }
				return;
			}
			overlay = NewOverlay<UIOverlay_Type2>("ManagingPasskey");
			overlay.Text = title;
			overlay.Detail = msg;
			overlay.ImageUri = AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_PASSKEY);
			ShowOverlay(overlay);
		}
		public void Close_ManagingPasskey() {
			UIOverlay_Type2 overlay = FindOverlay<UIOverlay_Type2>("ManagingPasskey");
			if (overlay == null) { return; }
			CloseOverlay(overlay);
		}

		/// <summary>
		/// Each call creates a new randomly named overlay, so notices stack; the returned overlay
		/// is what a caller passes to Close to remove it early.
		/// </summary>
		public UIOverlay_Type1 Show_UserNotice1(Uri imageUri, string text) { return Show_UserNotice1(imageUri, text, NoticeTimeout); }
		UIOverlay_Type1 Show_UserNotice1(Uri imageUri, string text, TimeSpan closeAfter) {
			UIOverlay_Type1 overlay = NewOverlay<UIOverlay_Type1>(null);
			overlay.Text = text;
			overlay.ImageUri = imageUri;
			if (overlay != null) { overlay.Helper.SetAutoClose(closeAfter); }
			ShowOverlay(overlay);
			return overlay;
		}
		public UIOverlay_Type2 Show_UserNotice2(Uri imageUri, string text, string detail) { return Show_UserNotice2(imageUri, text, detail, NoticeTimeout); }
		/// <summary>
		/// Only "\r\n" pairs become spaces, so a lone "\n" remains; an empty detail leaves Detail
		/// unset.
		/// </summary>
		UIOverlay_Type2 Show_UserNotice2(Uri imageUri, string text, string detail, TimeSpan closeAfter) {
			UIOverlay_Type2 overlay = NewOverlay<UIOverlay_Type2>(null);
			overlay.Text = text;
			if (!string.IsNullOrEmpty(detail)) {
				overlay.Detail = detail.Replace("\r\n", " ");
			}
			overlay.ImageUri = imageUri;
			if (overlay != null) { overlay.Helper.SetAutoClose(closeAfter); }
			ShowOverlay(overlay);
			return overlay;
		}
		
		/// <summary>
		/// The warning overloads reuse the notice paths with the warning icon and WarningTimeout by
		/// default.
		/// </summary>
		public UIOverlay_Type1 Show_Warning(string text) { return Show_Warning(text, this.WarningTimeout); }
		public UIOverlay_Type1 Show_Warning(string text, TimeSpan closeAfter) {
			return Show_UserNotice1(
				AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_MESSAGEBOX_WARNING),
				text,
				closeAfter
			);
		}
		public UIOverlay_Type2 Show_Warning(string text, string detail) { return Show_Warning(text, detail, this.WarningTimeout); }
		public UIOverlay_Type2 Show_Warning(string text, string detail, TimeSpan closeAfter) {
			return Show_UserNotice2(
				AMS.ClientTools.Resources.ResourceTool.GetURI(AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_MESSAGEBOX_WARNING),
				text, detail,
				closeAfter
			);
		}

		public delegate void PerformWhenShown();

		/// <summary>
		/// Keeps every child's height at a tenth of the host height, as NewOverlay sets it, and
		/// moves this control down by a twentieth; a 600-pixel host gives 60-pixel overlays and a
		/// 30-pixel top margin.
		/// </summary>
		private void Host_SizeChanged(object sender, SizeChangedEventArgs e) {
			foreach(object element in Host.Children) {
				UserControl overlay = element as UserControl;
				if (overlay != null) {
					overlay.Height = e.NewSize.Height / 10;
				}
			}
			this.Margin = new Thickness(0, e.NewSize.Height / 20, 0, 0);
		}
	}
}
