/*
 * Builds a name-to-directory map of the configuration and image files to back up or restore, taken
 * from fixed file names in common and user-specific data locations. Every entry follows one
 * pattern: resolve the FileInfo, then add it unless mustExist is set and the file is absent.
 */
using System.Collections.Generic;

using Alvotor.Utilities.Extensions;

using System.IO;

namespace EltaTo.Config {
	public static class ConfigurationBackupRestoreTool {

		/// <summary>
		/// Provides a list of files that could contain configuration that should be backuped.
		/// </summary>
		/// <param name="mustExist">If true only return files that exist otherwise return all configuration files.</param>
		/// <returns></returns>
		public static Dictionary<string, DirectoryInfo> Files(bool mustExist) {
			// Keyed by bare file name, so Add would throw ArgumentException if two entries shared
			// a name, even from different directories; each name added below is distinct.
			Dictionary<string, DirectoryInfo> files = new Dictionary<string, DirectoryInfo>();

			// Log Server
			{
				FileInfo fi = DataLocations.Common(DataLocations.LOGSERVER).GetFileInfo("ElderaLogServerConfig.xml");
				// Equivalent to !mustExist || fi.Exists: with mustExist true a missing file is
				// skipped, with false it is listed anyway, e.g. an absent Curtain.jpg still
				// appears.
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}
			}

			// License Agent
			{
				FileInfo fi = DataLocations.Common(DataLocations.LICENSE_AGENT).GetFileInfo("IWSLicenseAgentConfig.xml");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}
			}

			// Server
			{
				FileInfo fi = DataLocations.Common(DataLocations.AKEMI).GetFileInfo("AMSServerConfig.xml");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}
			}

			// Audio Wizard
			{
				FileInfo fi = DataLocations.Common(DataLocations.LANDAREX).GetFileInfo("AMSAudioWizardConfig.xml");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}
			}

			// Audio Wizard Normal & Ticker
			{
				// These four files come from the user-specific location rather than the common
				// one, so the result depends on the running user.
				FileInfo fi = DataLocations.UserSpecific(DataLocations.LANDAREX).GetFileInfo("AMSLandarexConfig.xml");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}

				fi = DataLocations.UserSpecific(DataLocations.LANDAREX).GetFileInfo("Startup.jpg");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}

				fi = DataLocations.UserSpecific(DataLocations.LANDAREX).GetFileInfo("Curtain.jpg");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}

				fi = DataLocations.UserSpecific(DataLocations.LANDAREX).GetFileInfo("Wallpaper.jpg");
				if (mustExist && fi.Exists || !mustExist) {
					files.Add(fi.Name, fi.Directory);
				}
			}

			return files;
		}
	}
}
