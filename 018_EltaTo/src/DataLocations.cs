using System;
using System.Configuration;
using System.IO;

namespace EltaTo
{
	/// <summary>
	/// The folders where the AMS components keep their data (configuration, logs, media).
	/// Common(...) is below the machine-wide application data folder, UserSpecific(...) below the
	/// current user's. Both roots can be set (Root, UserRoot; settings "EltaTo.DataLocations.Root"
	/// and "EltaTo.DataLocations.UserRoot" in the application settings or the environment variables
	/// AMS_DATA_ROOT and AMS_USER_DATA_ROOT), so runs and tests can use their own folder.
	/// </summary>
	public static class DataLocations
	{
		public const string AKEMI = "Alvotor/AMS/Akemi";
		public const string LANDAREX = "Alvotor/AMS/Landarex";
		public const string LICENSE_AGENT = "Alvotor/IWS/LicenseAgent";
		public const string LOGSERVER = "Alvotor/Logging";
		/// <summary>
		/// The default media folder; starts with a separator because it is also appended to a root path.
		/// </summary>
		public const string MEDIA = "/Alvotor/AMS/Media";

		private static string _root = Setting("EltaTo.DataLocations.Root", "AMS_DATA_ROOT", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
		private static string _userRoot = Setting("EltaTo.DataLocations.UserRoot", "AMS_USER_DATA_ROOT", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

		/// <summary>
		/// Gets and sets the root of the machine-wide data folders.
		/// </summary>
		public static string Root
		{
			get { return _root; }
			set { _root = value; }
		}

		/// <summary>
		/// Gets and sets the root of the per-user data folders.
		/// </summary>
		public static string UserRoot
		{
			get { return _userRoot; }
			set { _userRoot = value; }
		}

		/// <summary>
		/// The machine-wide data folder of a component (e.g. Common(AKEMI)). The folder is not created.
		/// </summary>
		public static DirectoryInfo Common(string location)
		{
			return Combine(Root, location);
		}

		/// <summary>
		/// The current user's data folder of a component (e.g. UserSpecific(LANDAREX)). The folder is not created.
		/// </summary>
		public static DirectoryInfo UserSpecific(string location)
		{
			return Combine(UserRoot, location);
		}

		private static DirectoryInfo Combine(string root, string location)
		{
			string relative = (location ?? "").Replace('\\', '/').Trim('/').Replace('/', Path.DirectorySeparatorChar);
			// A trailing separator lets callers append file names to FullName.
			return new DirectoryInfo(Path.Combine(root, relative) + Path.DirectorySeparatorChar);
		}

		internal static string Setting(string appSetting, string environmentVariable, string defaultValue)
		{
			string s = null;
			try { s = ConfigurationManager.AppSettings[appSetting]; }
			catch (ConfigurationErrorsException) { }
			if (String.IsNullOrEmpty(s)) s = Environment.GetEnvironmentVariable(environmentVariable);
			return String.IsNullOrEmpty(s) ? defaultValue : s.Trim();
		}
	}
}
