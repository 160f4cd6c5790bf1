using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Alvotor.Utilities.Config {
	/// <summary>
	/// Saves and loads a configuration as an XML file through the DataContractSerializer.
	/// </summary>
	/// <typeparam name="T">Type of the configuration.</typeparam>
	public static class ConfigurationTool<T> {
		/// <summary>
		/// Saves the configuration; the folder is created when missing.
		/// </summary>
		public static void SaveToFile(FileInfo fileInfo, T item) {
			if (fileInfo == null)
				throw new ArgumentNullException("fileInfo");
			fileInfo.Directory.Create();
			DataContractSerializer serializer = new DataContractSerializer(typeof(T));
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(fileInfo.FullName, settings)) {
				serializer.WriteObject(writer, item);
			}
		}

		/// <summary>
		/// Loads the configuration from the file.
		/// </summary>
		public static T LoadFromFile(FileInfo fileInfo) {
			if (fileInfo == null)
				throw new ArgumentNullException("fileInfo");
			DataContractSerializer serializer = new DataContractSerializer(typeof(T));
			using (FileStream stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read)) {
				return (T)serializer.ReadObject(stream);
			}
		}
	}
}
