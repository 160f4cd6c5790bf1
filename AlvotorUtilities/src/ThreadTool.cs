using System.Threading;

namespace Alvotor.Utilities {
	/// <summary>
	/// Thread helpers.
	/// </summary>
	public static class ThreadTool {
		/// <summary>
		/// Managed ID of the calling thread.
		/// </summary>
		public static int ManagedThreadID { get { return Thread.CurrentThread.ManagedThreadId; } }
	}
}
