using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Alvotor.Utilities.ConfigurationSerializer;

namespace EltaTo.Config {
	/// <summary>
	/// Tool to save and load robust configuration 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public static class ConfigurationTool<T> {
		/// <summary>
		/// Save configuration to robust configuration file.
		/// </summary>
		/// <param name="fileInfo"></param>
		/// <param name="item"></param>
		/// <example>
		/// <code source="..\..\..\Demo Code\Config\Example1.cs" language="cs" title="Saving a file" />
		/// <code source="..\..\..\Demo Code\Config\Example1.vb" language="vb" title="Saving a file" />
		/// </example>
		public static void SaveToRobustFile(FileInfo fileInfo, T item) {
			// Create does nothing if the folder already exists.
			fileInfo.Directory.Create();
			FileInfo oldConfigFile = new FileInfo(fileInfo.FullName + ".old");
			FileInfo newConfigFile = new FileInfo(fileInfo.FullName + ".new");

			if (fileInfo.Exists) {
				try {
					// A failed backup copy is ignored; the save goes on without a fresh .old file.
					fileInfo.CopyTo(oldConfigFile.FullName, true);
				} catch {
				}
			}

			// Writing to .new first means a failed serialize leaves the current file untouched.
			using (FileStream fstr = new FileStream(newConfigFile.FullName, FileMode.Create)) {
				RobustConfigurationSerializer serializer = new RobustConfigurationSerializer(typeof(T));
				serializer.Serialize(fstr, item);
			}

			if (newConfigFile.Exists) {
				// .new File is created, move it in place
				try {
					// If the copy fails, the .old backup is restored and the error is thrown
					// again.
					newConfigFile.CopyTo(fileInfo.FullName, true);
					newConfigFile.Delete();
				} catch (Exception ex) {
					if (oldConfigFile.Exists) {
						oldConfigFile.CopyTo(fileInfo.FullName, true);
					}
					// "throw ex" resets the exception's stack trace.
					throw ex;
				}
			}
		}

		/// <summary>
		/// Loads configuration from the file if it exists.
		/// </summary>
		/// <param name="fileInfo"></param>
		/// <returns>The configuration from the file.</returns>
		/// <example>
		/// <code source="..\..\..\Demo Code\Config\Example1.cs" language="cs" title="Loading a file" />
		/// <code source="..\..\..\Demo Code\Config\Example1.vb" language="vb" title="Loading a file" />
		/// </example>
		public static T LoadFromRobustFile(FileInfo fileInfo) {
			if (fileInfo == null) {
				throw new ArgumentNullException("fileInfo");
			}

			FileInfo oldConfigFile = new FileInfo(fileInfo.FullName + ".old");

			FileInfo configFile = fileInfo;
			// When the main file is missing, the .old backup kept by SaveToRobustFile is loaded
			// instead.
			if (!fileInfo.Exists) {
				configFile = oldConfigFile;

				if (!oldConfigFile.Exists) {
					throw new ArgumentException(fileInfo.FullName + " not found.");
				}
			}

			using (FileStream fstr = new FileStream(configFile.FullName, FileMode.Open)) {
				RobustConfigurationSerializer serializer = new RobustConfigurationSerializer(typeof(T));

				return (T)serializer.Deserialize(fstr);
			}
		}

		/// <summary>
		/// The item is written to .A.xml, read back, then written again to .B.xml, so comparing the
		/// two files shows any data lost in a round trip.
		/// </summary>
		public static void RoundTripTest(FileInfo fileInfo, T item) {
			fileInfo.Directory.Create();
			FileInfo oldConfigFile = new FileInfo(fileInfo.FullName + ".A.xml");
			FileInfo newConfigFile = new FileInfo(fileInfo.FullName + ".B.xml");

			RobustConfigurationSerializer serializer = new RobustConfigurationSerializer(typeof(T));

			using (FileStream fstr = new FileStream(oldConfigFile.FullName, FileMode.Create)) {
				serializer.Serialize(fstr, item);
			}

			using (FileStream fstr = new FileStream(oldConfigFile.FullName, FileMode.Open)) {
				object o;
				o = serializer.Deserialize(fstr);
				using (FileStream fstr2 = new FileStream(newConfigFile.FullName, FileMode.Create)) {
					serializer.Serialize(fstr2, o);
				}
			}
		}
	}
}
