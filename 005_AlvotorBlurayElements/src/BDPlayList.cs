using System.IO;

namespace Alvotor.Bluray.Elements
{
	/// <summary>
	/// One playlist of a disc, by its .mpls file in BDMV\PLAYLIST.
	/// </summary>
	public class BDPlayList
	{
		public BDPlayList(FileInfo file)
		{
			File = file;
		}

		public FileInfo File { get; private set; }
	}
}
