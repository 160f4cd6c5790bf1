using System;
using System.IO;

namespace Alvotor.Utilities.Extensions {
	/// <summary>
	/// Extension methods for files and folders.
	/// </summary>
	public static class FileSystemExtensions {
		/// <summary>
		/// Refreshes the cached state, then tells whether the folder exists.
		/// </summary>
		public static bool ReallyExists(this DirectoryInfo directoryInfo) {
			if (directoryInfo == null)
				return false;
			directoryInfo.Refresh();
			return directoryInfo.Exists;
		}

		/// <summary>
		/// Refreshes the cached state, then tells whether the file exists.
		/// </summary>
		public static bool ReallyExists(this FileInfo fileInfo) {
			if (fileInfo == null)
				return false;
			fileInfo.Refresh();
			return fileInfo.Exists;
		}

		/// <summary>
		/// The file of that name in this folder (leading separators of the name are dropped).
		/// </summary>
		public static FileInfo GetFileInfo(this DirectoryInfo directoryInfo, string name) {
			return new FileInfo(Path.Combine(directoryInfo.FullName, TrimName(name)));
		}

		/// <summary>
		/// The folder of that name in this folder (leading and trailing separators of the name are dropped).
		/// </summary>
		public static DirectoryInfo GetDirectoryInfo(this DirectoryInfo directoryInfo, string name) {
			return new DirectoryInfo(Path.Combine(directoryInfo.FullName, TrimName(name).TrimEnd('\\', '/')));
		}

		/// <summary>
		/// The file name without its extension.
		/// </summary>
		public static string NameWithoutExtension(this FileInfo fileInfo) {
			return Path.GetFileNameWithoutExtension(fileInfo.Name);
		}

		/// <summary>
		/// The extension without the leading dot.
		/// </summary>
		public static string ExtensionWithoutDot(this FileInfo fileInfo) {
			return fileInfo.Extension.TrimStart('.');
		}

		private static string TrimName(string name) {
			name = name.TrimStart('\\', '/');
			if (Path.DirectorySeparatorChar != '\\')
				name = name.Replace('\\', Path.DirectorySeparatorChar);
			return name;
		}
	}
}
