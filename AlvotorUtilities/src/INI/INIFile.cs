using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Alvotor.Utilities.INI {
	/// <summary>
	/// An INI file held in memory: sections of key=value lines. Section and key names are
	/// compared without case; the order of sections, keys and comment lines is kept on Save.
	/// </summary>
	public class INIFile {
		private class Section {
			public string Name;
			public List<string> Lines = new List<string>();
		}

		private readonly List<Section> _sections = new List<Section>();

		/// <summary>
		/// Loads the file when it exists.
		/// </summary>
		public INIFile(FileInfo file) {
			File = file;
			Load();
		}

		/// <summary>
		/// The file read and written.
		/// </summary>
		public FileInfo File { get; private set; }

		#region Load / Save

		private void Load() {
			_sections.Clear();
			// Lines before the first section header.
			Section current = new Section { Name = null };
			_sections.Add(current);
			if (File == null || !System.IO.File.Exists(File.FullName))
				return;
			foreach (string raw in System.IO.File.ReadAllLines(File.FullName, Encoding.Default)) {
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) {
					current = new Section { Name = line.Substring(1, line.Length - 2).Trim() };
					_sections.Add(current);
				}
				else {
					current.Lines.Add(raw);
				}
			}
		}

		/// <summary>
		/// Writes all sections back to the file.
		/// </summary>
		public void Save() {
			StringBuilder sb = new StringBuilder();
			foreach (Section section in _sections) {
				if (section.Name != null)
					sb.Append('[').Append(section.Name).Append(']').AppendLine();
				foreach (string line in section.Lines)
					sb.AppendLine(line);
			}
			File.Directory.Create();
			System.IO.File.WriteAllText(File.FullName, sb.ToString(), Encoding.Default);
		}

		#endregion

		#region Lookup

		private Section FindSection(string section) {
			foreach (Section s in _sections) {
				if (s.Name != null && String.Equals(s.Name, section, StringComparison.OrdinalIgnoreCase))
					return s;
			}
			return null;
		}

		private static int FindKey(Section section, string key) {
			for (int i = 0; i < section.Lines.Count; i++) {
				string line = section.Lines[i];
				int eq = line.IndexOf('=');
				if (eq <= 0 || line.TrimStart().StartsWith(";"))
					continue;
				if (String.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		public bool HasSection(string section) {
			return FindSection(section) != null;
		}

		public bool HasKey(string section, string key) {
			Section s = FindSection(section);
			return s != null && FindKey(s, key) >= 0;
		}

		#endregion

		#region Read

		/// <summary>
		/// The value of the key, or an empty string when it is missing.
		/// </summary>
		public string ReadString(string section, string key) {
			Section s = FindSection(section);
			if (s == null)
				return String.Empty;
			int i = FindKey(s, key);
			if (i < 0)
				return String.Empty;
			string line = s.Lines[i];
			return line.Substring(line.IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// The value as an integer, 0 when missing or not a number.
		/// </summary>
		public int ReadInt(string section, string key) {
			int result;
			return Int32.TryParse(ReadString(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}

		/// <summary>
		/// The value as a number, 0 when missing or not a number.
		/// </summary>
		public float ReadFloat(string section, string key) {
			string value = ReadString(section, key);
			float result;
			if (Single.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
				return result;
			return Single.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
		}

		/// <summary>
		/// True for a non-zero number or "true".
		/// </summary>
		public bool ReadBool(string section, string key) {
			string value = ReadString(section, key);
			bool result;
			if (Boolean.TryParse(value, out result))
				return result;
			return ReadInt(section, key) != 0;
		}

		#endregion

		#region Write

		/// <summary>
		/// Sets the key, adding the section and key when missing. Kept in memory until Save.
		/// </summary>
		public void WriteString(string section, string key, string value) {
			Section s = FindSection(section);
			if (s == null) {
				s = new Section { Name = section };
				_sections.Add(s);
			}
			string line = key + "=" + (value ?? String.Empty);
			int i = FindKey(s, key);
			if (i >= 0) {
				s.Lines[i] = line;
				return;
			}
			// New keys go after the section's last non-blank line.
			int insert = s.Lines.Count;
			while (insert > 0 && s.Lines[insert - 1].Trim().Length == 0)
				insert--;
			s.Lines.Insert(insert, line);
		}

		public void WriteEmptyString(string section, string key) {
			WriteString(section, key, String.Empty);
		}

		public void WriteInt(string section, string key, int value) {
			WriteString(section, key, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Written as 1 or 0.
		/// </summary>
		public void WriteBool(string section, string key, bool value) {
			WriteString(section, key, value ? "1" : "0");
		}

		#endregion
	}
}
