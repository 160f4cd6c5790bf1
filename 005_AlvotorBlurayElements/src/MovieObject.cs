/*
 * Reads one movie object from a binary stream as a flag byte, a skipped byte, a big-endian count
 * and then that many navigation commands, all taken from the same reader. The flags are exposed
 * read-only and ToString turns the set ones into a comma-separated label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
	public class MovieObject
	{
		#region Fields
	
		bool _resumeIntentionFlag;
		bool _menuCallMask;
		bool _titleSearchFlag;

		#endregion

		#region Properties

		public bool ResumeIntentionFlag
		{
			get { return _resumeIntentionFlag; }
			private set { _resumeIntentionFlag = value; }
		}

		public bool MenuCallMask
		{
			get { return _menuCallMask; }
			private set { _menuCallMask = value; }
		}

		public bool TitleSearchMask
		{
			get { return _titleSearchFlag; }
			private set { this._titleSearchFlag = value; }
		}

		public List<NavigationCommand> NavCommands
		{
			get { return _navCommands; }
		}
		private List<NavigationCommand> _navCommands = new List<NavigationCommand>();

		#endregion

		#region Methods

		public static MovieObject Parse(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			MovieObject navigationMovieObject = new MovieObject();

			// Only bits 7, 6 and 5 are used; e.g. 0xA0 sets resume intention and title search but
			// not menu call.
			byte _byte = reader.ReadByte();
			navigationMovieObject.ResumeIntentionFlag = (_byte & 128) == 128;
			navigationMovieObject.MenuCallMask = (_byte & 64) == 64;	
			navigationMovieObject.TitleSearchMask = (_byte & 32) == 32;
	
			// This byte is read only to move the reader to the command count; its value is not
			// kept.
			_byte = reader.ReadByte();

			UInt16 numberOfNavigationCommands = reader.ReadUInt16_BidEndian();
			// Commands are read in order because each Parse call continues where the previous one
			// stopped; a count of zero leaves the list empty.
			for (int i = 0; i < numberOfNavigationCommands; i++)
			{
				navigationMovieObject.NavCommands.Add( NavigationCommand.Parse(reader));
			}
			
			return navigationMovieObject;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			if (this.ResumeIntentionFlag)
			{
				builder.Append("Resume Intention");
			}

			// A separator is added only after an earlier label, so flags 0xA0 give "Resume
			// Intention, Title Search" and no flags give an empty string.
			if (this.MenuCallMask)
			{
				if (!String.IsNullOrWhiteSpace(builder.ToString()))
				{
					builder.Append(", ");
				}

				builder.Append("Menu Call");
			}

			if (this.TitleSearchMask)
			{
				if (!String.IsNullOrWhiteSpace(builder.ToString()))
				{
					builder.Append(", ");
				}

				builder.Append("Title Search");
			}

			return builder.ToString();
		}

		#endregion
	}
}
