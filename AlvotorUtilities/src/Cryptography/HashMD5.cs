using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Alvotor.Utilities.Cryptography {
	/// <summary>
	/// MD5 sums as lower-case hex text.
	/// </summary>
	public static class HashMD5 {
		public static string Sum(FileInfo file) {
			using (FileStream stream = file.OpenRead()) {
				return Sum(stream);
			}
		}

		public static string Sum(Stream stream) {
			using (MD5 md5 = MD5.Create()) {
				byte[] hash = md5.ComputeHash(stream);
				StringBuilder sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}
	}
}
