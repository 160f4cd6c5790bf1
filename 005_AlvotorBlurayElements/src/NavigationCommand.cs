using System;
using System.IO;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
	/// <summary>
	/// One HDMV navigation command of 12 bytes: a 4-byte operation code, then the destination and
	/// source operands, each 32-bit big-endian.
	/// </summary>
	public class NavigationCommand
	{
		#region Properties

		public int CommandGroup { get; private set; }
		public int CommandSubGroup { get; private set; }
		public int BranchOption { get; private set; }
		public int CompareOption { get; private set; }
		public int SetOption { get; private set; }
		public UInt32 Destination { get; private set; }
		public UInt32 Source { get; private set; }

		/// <summary>
		/// The command the operation code selects.
		/// </summary>
		public Command Command
		{
			get { return CommandHelper.Select(CommandGroup, CommandSubGroup, BranchOption, CompareOption, SetOption); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Reads exactly 12 bytes from the reader's current position.
		/// </summary>
		public static NavigationCommand Parse(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			NavigationCommand command = new NavigationCommand();

			// Operand count (3 bits), group (2 bits), subgroup (3 bits).
			byte _byte = reader.ReadByte();
			command.CommandGroup = (_byte & 0x18) >> 3;
			command.CommandSubGroup = _byte & 0x07;

			// Immediate flags (1 bit each), 2 reserved bits, branch option (4 bits).
			_byte = reader.ReadByte();
			command.BranchOption = _byte & 0x0F;

			// 4 reserved bits, compare option (4 bits).
			command.CompareOption = reader.ReadByte() & 0x0F;

			// 3 reserved bits, set option (5 bits).
			command.SetOption = reader.ReadByte() & 0x1F;

			command.Destination = reader.ReadUInt32_BidEndian();
			command.Source = reader.ReadUInt32_BidEndian();

			return command;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(this.Command);
			builder.Append(" ");
			builder.Append(this.Destination);
			builder.Append(", ");
			builder.Append(this.Source);
			return builder.ToString();
		}

		#endregion
	}
}
