/*
 * Parses one title entry from a fixed binary layout and formats it for display. Parse reads a type
 * byte, skips three bytes, reads a playback byte and skips one. It then reads a tail whose layout
 * depends on the object type: a big-endian movie object ID for HDMV, or a string read by
 * ReadString(5) for BD-J. ToString describes the entry using the same object type and playback
 * type.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
	public class Title
	{
		#region Fields

		private ObjectType _objectType;
		private AccessType _accessType;
		private PlaybackType _playbackType;
		private UInt16 _movieObjectID;
		private string _bdjObjectID = "";

		#endregion

		#region Properties

		public ObjectType ObjectType
		{
			get { return _objectType; }
			private set { _objectType = value; }
		}

		public AccessType AccessType
		{
			get { return _accessType; }
			private set { _accessType = value; }
		}

		public PlaybackType PlaybackType
		{
			get { return _playbackType; }
			private set { _playbackType = value; }
		}

		public UInt16 MovieObjectID
		{
			get { return _movieObjectID; }
			private set { _movieObjectID = value; }
		}

		public string BdjObjectID
		{
			get { return _bdjObjectID; }
			private set { _bdjObjectID = value; }
		}
		#endregion

		#region Methods

		public static Title Parse(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			Title title = new Title();

			// Bits 7-6 hold the object type and bits 5-4 the access type; e.g. 0x50 yields
			// ObjectType.HDMV (1) and AccessType.One (1). The two bits can also give 3, which is
			// not a named ObjectType and takes the default branch below.
			byte _byte = reader.ReadByte();
			title.ObjectType = (ObjectType)((_byte & 192) >> 6);
			title.AccessType = (AccessType)((_byte & 48) >> 4);
			reader.ReadBytes(3);

			_byte = reader.ReadByte();
			// A two-bit field only yields 0 to 3, so PlaybackType.Unknown (-1) is never produced
			// here.
			title.PlaybackType = (PlaybackType)((_byte & 192) >> 6);
			reader.ReadBytes(1);

			switch (title.ObjectType)
			{
				case ObjectType.HDMV:
					title.MovieObjectID = reader.ReadUInt16_BidEndian();
					reader.ReadBytes(4);
					break;
				case ObjectType.BD_J:
					title.BdjObjectID = reader.ReadString(5);
					reader.ReadBytes(1);
					break;
				// Unrecognised object types still skip six bytes, the same as the HDMV branch's 2
				// + 4, so the reader stays aligned for the next entry.
				default:
					reader.ReadBytes(6);
					break;
			}


			return title;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			switch (this.ObjectType)
			{
				case ObjectType.HDMV:
					builder.Append("HDMV (MObjID ");
					builder.Append(this.MovieObjectID);
					builder.Append(") ");

					// The playback type is matched against the object's family, so an HDMV title
					// carrying a BD-J playback value prints "?".
					switch (this.PlaybackType)
					{
						case PlaybackType.HDMV_Movie:
							builder.Append("movie ");
							break;
						case PlaybackType.HDMV_Interactive:
							builder.Append("interactive movie ");
							break;
						default:
							builder.Append("? ");
							break;
					}
					break;
				case ObjectType.BD_J:
					builder.Append(this.BdjObjectID);
					builder.Append(": ");

					builder.Append("BD-J ");

					switch (this.PlaybackType)
					{
						case PlaybackType.BD_J_Movie:
							builder.Append("movie ");
							break;
						case PlaybackType.BD_J_Interactive:
							builder.Append("interactive movie ");
							break;
						default:
							builder.Append("? ");
							break;
					}
					break;
				default:
					builder.Append("Unknown ");
					break;
			}
			
			// Trim drops the trailing space, giving e.g. "HDMV (MObjID 5) movie".
			return builder.ToString().Trim();
		}

		#endregion
	}
}
