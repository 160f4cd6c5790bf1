using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Alvotor.Win32.WindowsFilteringPlatform.Filters;
using Alvotor.Win32.WindowsFilteringPlatform.FilterConditions;


namespace Alvotor.Win32.WindowsFilteringPlatform
{
    /// <summary>
    /// .Net managed wrapper class for the firewall
    /// </summary>
    public class WFPFirewall : IDisposable
    {
        #region Private members

        /// <summary>
        /// IntPtr.Zero means no engine session is open; Disengage returns early on it.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// Native records of everything added in this session, kept so Disengage can delete them by
        /// key and by id.
        /// </summary>
        private List<WFPNative.FWPM_SUBLAYER0> _internalSublayers = new List<WFPNative.FWPM_SUBLAYER0>();
        private List<WFPNative.FWPM_FILTER0> _internalFilters = new List<WFPNative.FWPM_FILTER0>();

        #endregion

        #region Public interface

        /// <summary>
        /// Holds the handle to the WFP
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle; }
            private set { _handle = value; }
        }

        /// <summary>
        /// Releases the WFP instance
        /// </summary>
        public void Dispose()
        {
            // Once the handle is back to zero, further calls do nothing.
            Disengage();
        }

        /// <summary>
        /// Opens a new WFP instance and adds the specified collection of <see cref="Sublayer"/> 
        /// instances to the filtering engine
        /// </summary>
        /// <param name="sublayers">List of sublayers to be added</param>
        public void Engage(List<Sublayer> sublayers)
        {
            // Check inputs
            if (sublayers == null) throw new ArgumentNullException("sublayers");
            // An empty list is rejected before any session is opened.
            if (sublayers.Count <= 0) throw new ArgumentException("sublayers are required");

            // Ensure the engine has been disengaged
            Disengage();

            // Create a FilterEngine session
            WFPNative.FWP_E error = (WFPNative.FWP_E)WFPNative.FwpmEngineOpen0(null, (int)WFPNative.RPC_C_AUTHN.WINNT, IntPtr.Zero, IntPtr.Zero, ref _handle);
            // Nothing has been added yet at this point, so no rollback is needed.
            if (error != WFPNative.FWP_E.Success)
                throw new WFPException(error, "Failed to open WFP.");

            // Exceptions may occur in the body of the following try block. 

            try
            {
                // Advances only for auto-weighted sublayers; explicit weights leave it alone. E.g.
                // weights -1, 500, -1 give 0, 500, 1.
                ushort weight = 0; // If a sub-layer has not been weighted, it is set to SubLayer index
                foreach (Sublayer sublayer in sublayers)
                {
                    // Add the sublayer
                    WFPNative.FWPM_SUBLAYER0 fwpmSubLayer = new WFPNative.FWPM_SUBLAYER0();
                    // A new key on every Engage; the filters below reference it and Disengage
                    // deletes by it.
                    fwpmSubLayer.subLayerKey = Guid.NewGuid();
                    fwpmSubLayer.displayData.name = sublayer.Name;
                    fwpmSubLayer.displayData.description = sublayer.Description;
                    if (sublayer.Weight < 0)
                    {
                        // Weight not set, so auto-weight
                        fwpmSubLayer.weight = weight;
                        weight++;
                    }
                    else
                    {
                        // Weight is used
                        fwpmSubLayer.weight = (ushort)sublayer.Weight;
                    }
                    error = (WFPNative.FWP_E)WFPNative.FwpmSubLayerAdd0(Handle, ref fwpmSubLayer, IntPtr.Zero);
                    // Recorded only after the engine accepts it, so rollback deletes exactly what
                    // exists.
                    if (error == WFPNative.FWP_E.Success)
                        _internalSublayers.Add(fwpmSubLayer);
                    else
                        throw new WFPException(error, "Failed to add sublayer (" + sublayer.Name + ").");

                    // Add the sublayer filters to the sublayer
                    byte filterWeight = 0;  // If a filter has not been weighted, it is set automatically
                    // filterWeight restarts at 0 for each sublayer, so auto weights are counted
                    // per sublayer.
                    foreach (Filter filter in sublayer.Filters)
                    {
                        // Add the filter
                        WFPNative.FWPM_FILTER0 fwpmFilter = new WFPNative.FWPM_FILTER0();
                        // Zero on input; the engine returns the real id through the out parameter.
                        fwpmFilter.filterId = 0;
                        fwpmFilter.filterKey = Guid.NewGuid();
                        fwpmFilter.subLayerKey = fwpmSubLayer.subLayerKey;
                        fwpmFilter.displayData.name = filter.Name;
                        fwpmFilter.displayData.description = filter.Description;
                        // Sent as UINT8, matching the [0, 255] clamp in Filter.Weight. Auto
                        // weights count like sublayers: -1, 200, -1 give 0, 200, 1.
                        fwpmFilter.weight.type = WFPNative.FWP_DATA_TYPE.UINT8;
                        // Determine weight of the filter
                        if (filter.Weight < 0)
                        {
                            // Weight not specified
                            fwpmFilter.weight.value.uint8 = filterWeight;
                            filterWeight++;
                        }
                        else
                        {
                            // Value of weight is used
                            fwpmFilter.weight.value.uint8 = (byte)filter.Weight;
                        }
                        fwpmFilter.layerKey = FilterLayerHelper.ToGuid(filter.Layer);
                        fwpmFilter.action.type = FilterActionHelper.ToFWP_ACTION(filter.Action);
                        // Unmanaged buffers for this filter only; the finally block below frees
                        // them whether the add succeeds or throws.
                        List<IntPtr> conditionsAllocatedMemory = new List<IntPtr>();
                        try
                        {
                            // Define the conditions of the filter
                            if (filter.Conditions.Count > 0)
                            {
                                // Some conditions are supplied
                                WFPNative.FWPM_FILTER_CONDITION0[] conditions = new WFPNative.FWPM_FILTER_CONDITION0[filter.Conditions.Count];

                                for (int index = 0; index < filter.Conditions.Count; index++)
                                {
                                    FilterCondition filterCondition = filter.Conditions[index];
                                    // The base structure comes from the condition. IPv4 conditions
                                    // still need an unmanaged address/mask block, because the
                                    // value union holds a pointer to it.
                                    WFPNative.FWPM_FILTER_CONDITION0 condition = filterCondition.GetFWPM();
                                    // Do we have an IPv4 condition to deal with?
                                    if (filterCondition is FilterConditionIPv4Address)
                                    {
                                        FilterConditionIPv4Address ipCondition = (FilterConditionIPv4Address)filterCondition;
                                        WFPNative.FWP_V4_ADDR_AND_MASK fwpAddressMask = new WFPNative.FWP_V4_ADDR_AND_MASK();
                                        fwpAddressMask.addr = FilterConditionIPv4Address.IPAddressToUInt(ipCondition.Address);
                                        fwpAddressMask.mask = FilterConditionIPv4Address.IPAddressToUInt(ipCondition.Mask);

                                        // One block per IPv4 condition, tracked so the finally
                                        // block frees it.
                                        IntPtr lpFwpAddressMask = Marshal.AllocHGlobal(Marshal.SizeOf(fwpAddressMask));
                                        Marshal.StructureToPtr(fwpAddressMask, lpFwpAddressMask, true);
                                        conditionsAllocatedMemory.Add(lpFwpAddressMask);

                                        condition.conditionValue.value.v4AddrMask = lpFwpAddressMask;
                                    }
                                    conditions[index] = condition;
                                }

                                // All elements share one struct type, so the first element's size
                                // is the stride. E.g. 3 conditions of size S take 3*S bytes, with
                                // element 2 at base + 2*S.
                                int sizeInBytes = Marshal.SizeOf(conditions[0]);
                                IntPtr lpConditions = Marshal.AllocHGlobal(conditions.Count() * sizeInBytes);
                                conditionsAllocatedMemory.Add(lpConditions);
                                for (int index = 0; index < conditions.Count(); index++)
                                {
                                    // ToInt64 keeps the pointer arithmetic correct in 64-bit
                                    // processes.
                                    IntPtr cellPtr = (IntPtr)(lpConditions.ToInt64() + (index * sizeInBytes));
                                    Marshal.StructureToPtr(conditions[index], cellPtr, true);
                                }

                                fwpmFilter.filterCondition = lpConditions;
                                // With no conditions, numFilterConditions stays 0 and
                                // filterCondition is left unset.
                                fwpmFilter.numFilterConditions = (UInt32)conditions.Count();
                            }

                            UInt64 filterId = 0;
                            error = (WFPNative.FWP_E)WFPNative.FwpmFilterAdd0(Handle, ref fwpmFilter, IntPtr.Zero, ref filterId);
                            if (error == WFPNative.FWP_E.Success)
                            {
                                // Stored so Disengage can delete the filter with
                                // FwpmFilterDeleteById0.
                                fwpmFilter.filterId = filterId;
                                _internalFilters.Add(fwpmFilter);
                            }
                            else
                                throw new WFPException(error, "Failed to add filter (" + filter.Name + ").");
                        }
                        finally
                        {
                            // Release any extraneous memory
                            foreach (IntPtr lpFwpAddressMask in conditionsAllocatedMemory)
                                Marshal.FreeHGlobal(lpFwpAddressMask);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Deletes every sublayer and filter added so far and closes the session before
                // rethrowing.
                Disengage();
                throw ex;
            }
        }

        /// <summary>
        /// Opens a new WFP instance and adds the specified <see cref="Sublayer"/> instance to the filtering engine
        /// </summary>
        /// <param name="sublayer">Sublayer to be added</param>
        public void Engage(Sublayer sublayer)
        {
            // Check inputs
            if (sublayer == null) throw new ArgumentNullException("sublayer");

            // Add list 
            List<Sublayer> sublayers = new List<Sublayer>();
            // Wraps the single sublayer so both overloads share one code path.
            sublayers.Add(sublayer);

            // Engage with list
            Engage(sublayers);
        }

        /// <summary>
        /// Closes the WFP instance
        /// </summary>
        public void Disengage()
        {
            // Not engaged, or already disengaged.
            if (Handle.Equals(IntPtr.Zero))
                return;

            // Filters are deleted before sublayers because each filter references its sublayer by
            // key.
            try
            {
                // Remove all the filters
                foreach (WFPNative.FWPM_FILTER0 filter in _internalFilters.ToArray())
                {
                    // Iterating a ToArray snapshot lets entries be removed from the list inside
                    // the loop; an entry leaves the list only when its deletion succeeds.
                    var fwpmFilter = filter;
                    WFPNative.FWP_E error = (WFPNative.FWP_E)WFPNative.FwpmFilterDeleteById0(Handle, fwpmFilter.filterId);
                    if (error == WFPNative.FWP_E.Success)
                        _internalFilters.Remove(filter);
                    else
                        throw new WFPException(error, "Failed to remove filtyer (" + filter.displayData.name + ").");
                }

                // Remove all the sublayers
                foreach (WFPNative.FWPM_SUBLAYER0 sublayer in _internalSublayers.ToArray())
                {
                    var fwpmSublayer = sublayer;

                    Guid subLayerKey = fwpmSublayer.subLayerKey;
                    // The key is passed by reference, so it is copied into a local first.
                    WFPNative.FWP_E error = (WFPNative.FWP_E)WFPNative.FwpmSubLayerDeleteByKey0(Handle, ref subLayerKey);
                    if (error == WFPNative.FWP_E.Success)
                        _internalSublayers.Remove(fwpmSublayer);
                    else
                        throw new WFPException(error, "Failed to remove sublayer (" + fwpmSublayer.displayData.name + ").");
                }
            }
            finally
            {
                // Close the filtering engine
                WFPNative.FWP_E error = (WFPNative.FWP_E)WFPNative.FwpmEngineClose0(Handle);
                // The engine is closed even if a deletion above threw. The handle is cleared only
                // when the close succeeds, so a failed close leaves it set.
                if (error == WFPNative.FWP_E.Success)
                    Handle = IntPtr.Zero;
                else
                    throw new WFPException(error, "Failed to close WFP.");
            }
        }

        #endregion
    }
}
