/*
 * Exposes a single read-only long, TotalUsedBytes, giving a byte total.
 */
namespace EltaTo.AMS.MediaServer.Storage
{
	public interface IStorageUtilization
	{
		long TotalUsedBytes { get; }
	}
}
