using System.IO;
using Alvotor.Bluray.Elements;

namespace Alvotor.Bluray
{
	/// <summary>
	/// Entry point for reading the files of a BDMV folder.
	/// </summary>
	public static class Reader
	{
		/// <summary>
		/// Reads a playlist file (PLAYLIST\*.mpls).
		/// </summary>
		public static MoviePlayListFile PlaylistFile(FileInfo file)
		{
			using (BinaryReader reader = new BinaryReader(file.OpenRead()))
			{
				return MoviePlayListFile.Parse(reader);
			}
		}

		/// <summary>
		/// Reads a disc's index.bdmv.
		/// </summary>
		public static IndexFile IndexFile(FileInfo file)
		{
			using (BinaryReader reader = new BinaryReader(file.OpenRead()))
			{
				return Elements.IndexFile.Parse(reader);
			}
		}
	}
}
