using Alvotor.Utilities.Extensions;

namespace EltaTo.Storage
{
    public static class WriteStrategyHelper
    {
        /// <summary>
        /// Case-insensitive; unknown text gives MostFreePercent.
        /// </summary>
        public static WriteStrategy Parse(string writeStrategy)
        {
            return (writeStrategy ?? "").Trim().TryParse(WriteStrategy.MostFreePercent, true);
        }

        public static string ToString(WriteStrategy writeStrategy)
        {
            return System.Enum.GetName(typeof(WriteStrategy), writeStrategy);
        }
    }
}
