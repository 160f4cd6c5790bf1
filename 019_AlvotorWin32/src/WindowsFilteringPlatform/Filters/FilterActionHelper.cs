using System;


namespace Alvotor.Win32.WindowsFilteringPlatform.Filters
{
    public static class FilterActionHelper
    {
        private const UInt32 FWP_ACTION_BLOCK = 0x1001;
        private const UInt32 FWP_ACTION_PERMIT = 0x1002;
        private const UInt32 FWP_ACTION_NONE = 0x0007;

        /// <summary>
        /// Any value other than Block or Permit maps to FWP_ACTION_NONE. Engage uses the result as
        /// the native action type.
        /// </summary>
        public static UInt32 ToFWP_ACTION(FilterAction action)
        {
            switch (action)
            {
                case FilterAction.Block:
                    return FWP_ACTION_BLOCK;
                case FilterAction.Permit:
                    return FWP_ACTION_PERMIT;
                default:
                    return FWP_ACTION_NONE;
            }
        }
    }
}
