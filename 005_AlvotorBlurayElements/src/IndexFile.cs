using System;
using System.Collections.Generic;
using System.IO;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
	/// <summary>
	/// The disc's index.bdmv: a 40-byte header ("INDX", version, the Indexes address), the
	/// AppInfoBDMV straight after it, and at the Indexes address the FirstPlayback and TopMenu
	/// entries and the titles.
	/// </summary>
	public class IndexFile
	{
		#region Properties

		public string Version { get; private set; }

		/// <summary>
		/// Overall app description (output mode, video format, user data).
		/// </summary>
		public AppInfoBDMV AppInfo { get; private set; }

		public Title FirstPlayback { get; private set; }

		public Title TopMenu { get; private set; }

		public List<Title> Titles
		{
			get { return _titles; }
		}
		private List<Title> _titles = new List<Title>();

		#endregion

		#region Methods

		/// <summary>
		/// Parse an index.bdmv from the reader, which stands at the start of the file.
		/// </summary>
		public static IndexFile Parse(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			IndexFile ret = new IndexFile();

			// A wrong type indicator is only logged, as for MPLS files.
			string typeIndicator = new string(reader.ReadChars(4));
			if (!typeIndicator.Equals("INDX"))
			{
				Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/IndexFile"), "Type Indicator was NOT \"INDX\" (it was " + typeIndicator + ")", LogLevel.Warning));
			}
			ret.Version = new string(reader.ReadChars(4));

			UInt32 indexesAddress = reader.ReadUInt32_BidEndian();
			// Extension data address, then 24 reserved bytes.
			reader.ReadUInt32_BidEndian();
			reader.ReadBytes(24);

			ret.AppInfo = AppInfoBDMV.Parse(reader);

			if (indexesAddress > 0)
			{
				reader.BaseStream.Seek(indexesAddress, SeekOrigin.Begin);
				// Length of the Indexes block.
				reader.ReadUInt32_BidEndian();
				// FirstPlayback and TopMenu share the 12-byte layout of a title entry.
				ret.FirstPlayback = Title.Parse(reader);
				ret.TopMenu = Title.Parse(reader);
				UInt16 numberOfTitles = reader.ReadUInt16_BidEndian();
				for (int i = 0; i < numberOfTitles; i++)
				{
					ret.Titles.Add(Title.Parse(reader));
				}
			}

			return ret;
		}

		#endregion
	}
}
