using System;
using System.Runtime.InteropServices;

/*
 * https://learn.microsoft.com/en-gb/windows/win32/fwp/windows-filtering-platform-start-page
 * https://github.com/MicrosoftDocs/sdk-api/blob/docs/sdk-api-src/content/fwpmu/nf-fwpmu-fwpmentryopen0.md
 * https://www.codeproject.com/Articles/27924/How-to-block-Internet-access-for-an-application
 * https://msdn.microsoft.com/en-us/library/windows/desktop/aa364982(v=vs.85).aspx
 * https://learn.microsoft.com/en-us/windows/win32/api/fwpmtypes/ns-fwpmtypes-fwpm_provider_context0
 * https://learn.microsoft.com/en-us/windows/win32/api/fwpmtypes/ns-fwpmtypes-fwpm_callout0
 * https://learn.microsoft.com/en-us/windows/win32/api/fwpmtypes/ns-fwpmtypes-fwpm_provider0
 * https://learn.microsoft.com/en-us/windows/win32/api/fwpmtypes/ns-fwpmtypes-fwpm_action0
 * https://learn.microsoft.com/en-us/windows/win32/api/fwptypes/ns-fwptypes-fwp_value0
 * https://learn.microsoft.com/en-us/windows/win32/api/fwptypes/ns-fwptypes-fwp_byte_blob
 * 
*/
namespace Alvotor.Win32.WindowsFilteringPlatform
{
  public static class WFPNative
  {
    /// <summary>
    /// Action flag bits that are ORed with a small ordinal to build each FWP_ACTION value. For
    /// example, BLOCK is 0x1000 | 0x0001 = 0x1001, and CALLOUT_TERMINATING is 0x4000 | 0x1000 |
    /// 0x0003 = 0x5003. The bit values have to stay as they are, because the engine reads the flag
    /// bits out of the action type.
    /// </summary>
    private const int FWP_ACTION_FLAG_TERMINATING = 0x00001000;
    /// <summary>
    /// NON_TERMINATING (0x2000) marks an action that lets the filter search go on. CONTINUE is
    /// 0x2000 | 0x0006 = 0x2006, and CALLOUT_INSPECTION is 0x4000 | 0x2000 | 0x0004 = 0x6004.
    /// </summary>
    private const int FWP_ACTION_FLAG_NON_TERMINATING = 0x00002000;
    /// <summary>
    /// CALLOUT (0x4000) marks actions that invoke a callout. CALLOUT_UNKNOWN carries this bit with
    /// neither the terminating nor the non-terminating bit, which gives 0x4005.
    /// </summary>
    private const int FWP_ACTION_FLAG_CALLOUT = 0x00004000;

    #region External Functions

    /// <summary>
    /// Every import returns a status code in its UInt32 result, which can be compared against
    /// FWP_E. Zero means success, so check the return value rather than Marshal.GetLastWin32Error.
    /// The engineHandle is written only on success. Pass IntPtr.Zero for authIdentity and session
    /// to use the defaults. A handle opened here must be released with FwpmEngineClose0.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmEngineOpen0([MarshalAs(UnmanagedType.LPWStr)] String serverName, UInt32 authnService, IntPtr authIdentity, IntPtr session, ref IntPtr engineHandle);

    /// <summary>
    /// Closes a handle obtained from FwpmEngineOpen0. Do not use the handle again after this call.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmEngineClose0(IntPtr engineHandle);

    /// <summary>
    /// The sublayer struct is marshalled by reference, and its display strings are copied for the
    /// duration of the call. Adding a key that already exists returns FWP_E.AlreadyExists.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmSubLayerAdd0(IntPtr engineHandle, ref FWPM_SUBLAYER0 sublayer, IntPtr securityDescriptor);

    /// <summary>
    /// Removes a sublayer by its GUID key. The key is passed by reference because the native
    /// signature takes a pointer to a GUID.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmSubLayerDeleteByKey0(IntPtr engineHandle, ref Guid key);

    /// <summary>
    /// On success, id receives the runtime filter id that FwpmFilterDeleteById0 accepts. The
    /// filterCondition pointer inside the struct must point to unmanaged memory that stays valid
    /// until this call returns.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmFilterAdd0(IntPtr engineHandle, ref FWPM_FILTER0 filter, IntPtr sd, ref UInt64 id);

    /// <summary>
    /// Deletes a filter by the GUID placed in FWPM_FILTER0.filterKey when it was added. An unknown
    /// key returns FWP_E.FilterNotFound.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmFilterDeleteByKey0(IntPtr engineHandle, ref Guid key);

    /// <summary>
    /// Deletes a filter by the 64-bit runtime id that FwpmFilterAdd0 returned.
    /// </summary>
    [DllImport("FWPUClnt.dll", SetLastError = true)]
    public static extern UInt32 FwpmFilterDeleteById0(IntPtr engineHandle, UInt64 id);

    #endregion External Functions

    #region Win32 GUIDs

    /// <summary>
    /// See https://msdn.microsoft.com/en-us/library/windows/desktop/aa364915(v=vs.85).aspx
    /// and http://ipxr.co/fwpmu/c86fd1bf-21cd-497e-a0bb-17425c885c58
    /// </summary>
    public static class FWPM_LAYER
    {
      // The INBOUND_IPPACKET_V layers are invoked as soon as possible on a receive operation.
      // The INBOUND_IPPACKET_V layers are invoked by the Internet protocol (IP) module as soon as possible after an inbound network packet from the exterior is parsed and before any network packet reassembly.
      /// <summary>
      /// Layer for monitoring or reassembling inbound IPv4 network packets from the exterior.
      /// </summary>
      public static readonly Guid INBOUND_IPPACKET_V4 = new Guid("c86fd1bf-21cd-497e-a0bb-17425c885c58");
      /// <summary>
      /// Layer for dropping inbound IPv4 network packets from the exterior before any network packet reassembly.
      /// </summary>
      public static readonly Guid INBOUND_IPPACKET_V4_DISCARD = new Guid("b5a230d0-a8c0-44f2-916e-991b53ded1f7");
      /// <summary>
      /// Layer for monitoring or reassembling inbound IPv6 network packets from the exterior.
      /// </summary>
      public static readonly Guid INBOUND_IPPACKET_V6 = new Guid("f52032cb-991c-46e7-971d-2601459a91ca");
      /// <summary>
      /// Layer for dropping inbound IPv6 network packets from the exterior before any network packet reassembly.
      /// </summary>
      public static readonly Guid INBOUND_IPPACKET_V6_DISCARD = new Guid("bb24c279-93b4-47a2-83ad-ae1698b50885");
      // The OUTBOUND_IPPACKET_V layers are invoked after the final packet is passed from the application and may have changed due to IP processing.
      // The OUTBOUND_IPPACKET_V layers are invoked by the IP module after the final packet is passed from the application to the transport layer and after any network fragmentation but immediately before the packet is transmitted to network.
      // At this layer, the content, formats, and lengths of packets may have been altered by IP processing.
      /// <summary>
      /// Layer for monitoring or fragmenting outbound IPv4 network packets to the exterior.
      /// </summary>
      public static readonly Guid OUTBOUND_IPPACKET_V4 = new Guid("1e5c9fae-8a84-4135-a331-950b54229ecd");
      /// <summary>
      /// Layer for dropping outbound IPv4 network packets to the exterior after any network packet fragmentation.
      /// </summary>
      public static readonly Guid OUTBOUND_IPPACKET_V4_DISCARD = new Guid("08e4bcb5-b647-48f3-953c-e5ddbd03937e");
      /// <summary>
      /// Layer for monitoring or fragmenting outbound IPv6 network packets to the exterior.
      /// </summary>
      public static readonly Guid OUTBOUND_IPPACKET_V6 = new Guid("a3b3ab6b-3564-488c-9117-f34e82142763");
      /// <summary>
      /// Layer for dropping outbound IPv6 network packets to the exterior after any network packet fragmentation.
      /// </summary>
      public static readonly Guid OUTBOUND_IPPACKET_V6_DISCARD = new Guid("9513d7c4-a934-49dc-91a7-6ccb80cc02e3");
      // The IPFORWARD_V layers are invoked on receive if packets are to be forwarded to another network interface card (NIC) and on send immediately after the routing decision.
      /// <summary>
      /// Layer for monitoring or modifying outbound IPv4 network packets forwarded to another network interface card (NIC).
      /// </summary>
      public static readonly Guid IPFORWARD_V4 = new Guid("a82acc24-4ee1-4ee1-b465-fd1d25cb10a4");
      /// <summary>
      /// Layer for dropping outbound IPv4 network packets before forwarding to another network interface card (NIC).
      /// </summary>
      public static readonly Guid IPFORWARD_V4_DISCARD = new Guid("9e9ea773-2fae-4210-8f17-34129ef369eb");
      /// <summary>
      /// Layer for monitoring or modifying outbound IPv6 network packets forwarded to another network interface card (NIC).
      /// </summary>
      public static readonly Guid IPFORWARD_V6 = new Guid("7b964818-19c7-493a-b71f-832c3684d28c");
      /// <summary>
      /// Layer for dropping outbound IPv6 network packets before forwarding to another network interface card (NIC).
      /// </summary>
      public static readonly Guid IPFORWARD_V6_DISCARD = new Guid("31524a5d-1dfe-472f-bb93-518ee945d8a2");
      // The INBOUND_TRANSPORT_V layers are invoked for UDP, connection requests for TCP and raw IP packets on receive.
      // These layers are invoked after the IP reassembly and the TCP delivery module passes the network payload of the network packets to TCP. Also, these layers are invoked after the stream reassembly by TCP.
      // Also, these layers are invoked for incoming DCCP, ICMP and other protocols with no corresponding ALE support.
      /// <summary>
      /// Layer for monitoring or modifying inbound IPv4 network packets from the exterior to local transport protocols like TCP, UDP, DCCP, or ICMP after any network packet reassembly.
      /// </summary>
      public static readonly Guid INBOUND_TRANSPORT_V4 = new Guid("5926dfc8-e3cf-4426-a283-dc393f5d0f9d");
      /// <summary>
      /// Layer for dropping inbound IPv4 network packets from the exterior to local transport protocols like TCP, UDP, DCCP, or ICMP after any network packet reassembly.
      /// </summary>
      public static readonly Guid INBOUND_TRANSPORT_V4_DISCARD = new Guid("ac4a9833-f69d-4648-b261-6dc84835ef39");
      /// <summary>
      /// Layer for monitoring or modifying inbound IPv6 network packets from the exterior to local transport protocols like TCP, UDP, DCCP, or ICMP after any network packet reassembly.
      /// </summary>
      public static readonly Guid INBOUND_TRANSPORT_V6 = new Guid("634a869f-fc23-4b90-b0c1-bf620a36ae6f");
      /// <summary>
      /// Layer for dropping inbound IPv6 network packets from the exterior to local transport protocols like TCP, UDP, DCCP, or ICMP after any network packet reassembly.
      /// </summary>
      public static readonly Guid INBOUND_TRANSPORT_V6_DISCARD = new Guid("2a6ff955-3b2b-49d2-9848-ad9d72dcaab7");
      // The OUTBOUND_TRANSPORT_V layers are invoked for UDP and connection requests for TCP and raw IP packets on send.
      // The OUTBOUND_TRANSPORT_V layers are invoked before the transport protocol has encapsulated the data into network packets and before the packets are passed to the IP module for transmission.
      // At this point, the transport protocol has already computed the necessary checksums and encapsulated the data into network packets.
      /// <summary>
      /// Layer for monitoring or fragmenting outbound IPv4 network packets from local transport protocols like TCP, UDP, DCCP, or ICMP to the exterior.
      /// </summary>
      public static readonly Guid OUTBOUND_TRANSPORT_V4 = new Guid("09e61aea-d214-46e2-9b21-b26b0b2f28c8");
      /// <summary>
      /// Layer for dropping outbound IPv4 network packets from local transport protocols like TCP, UDP, DCCP, or ICMP to the exterior.
      /// </summary>
      public static readonly Guid OUTBOUND_TRANSPORT_V4_DISCARD = new Guid("c5f10551-bdb0-43d7-a313-50e211f4d68a");
      /// <summary>
      /// Layer for monitoring or fragmenting outbound IPv6 network packets from local transport protocols like TCP, UDP, DCCP, or ICMP to the exterior.
      /// </summary>
      public static readonly Guid OUTBOUND_TRANSPORT_V6 = new Guid("e1735bde-013f-4655-b351-a49e15762df0");
      /// <summary>
      /// Layer for dropping outbound IPv6 network packets from local transport protocols like TCP, UDP, DCCP, or ICMP to the exterior.
      /// </summary>
      public static readonly Guid OUTBOUND_TRANSPORT_V6_DISCARD = new Guid("f433df69-ccbd-482e-b9b2-57165658c3b3");
      // These layers are invoked with a stream of data for UDP and TCP connections and never invoked for connectionless protocols like ICMP.
      // This data has been collected by TCP and is in ordered form without any duplicates.
      /// <summary>
      /// Layer for monitoring or modifying inbound IPv4 network stream data received from local transport protocols like TCP or UDP after stream reassembly.
      /// </summary>
      public static readonly Guid STREAM_V4 = new Guid("3b89653c-c170-49e4-b1cd-e0eeeee19a3e");
      /// <summary>
      /// Layer for dropping inbound IPv4 network stream data received from local transport protocols like TCP or UDP after stream reassembly.
      /// </summary>
      public static readonly Guid STREAM_V4_DISCARD = new Guid("25c4c2c2-25ff-4352-82f9-c54a4a4726dc");
      /// <summary>
      /// Layer for monitoring or modifying inbound IPv6 network stream data received from local transport protocols like TCP or UDP after stream reassembly.
      /// </summary>
      public static readonly Guid STREAM_V6 = new Guid("47c9137a-7ec4-46b3-b6e4-48e926b1eda4");
      /// <summary>
      /// Layer for dropping inbound IPv6 network stream data received from local transport protocols like TCP or UDP after stream reassembly.
      /// </summary>
      public static readonly Guid STREAM_V6_DISCARD = new Guid("10a59fc7-b628-4c41-9eb8-cf37d55103cf");
      // The DATAGRAM_DATA_V layers are invoked at line speed for arbitrary connectionless network packets of applications. At this layer, there is no layer 4 protocol association with the network packets.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 datagram (connectionless network) packets arriving on a network interface card (NIC) before passing to local transport protocols like TCP or UDP.
      /// </summary>
      public static readonly Guid DATAGRAM_DATA_V4 = new Guid("3d08bf4e-45f6-4930-a922-417098e20027");
      /// <summary>
      /// Layer for dropping IPv4 datagram (connectionless network) packets arriving on a network interface card (NIC) before passing to local transport protocols like TCP or UDP.
      /// </summary>
      public static readonly Guid DATAGRAM_DATA_V4_DISCARD = new Guid("18e330c6-7248-4e52-aaab-472ed67704fd");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 datagram (connectionless network) packets arriving on a network interface card (NIC) before passing to local transport protocols like TCP or UDP.
      /// </summary>
      public static readonly Guid DATAGRAM_DATA_V6 = new Guid("fa45fe2f-3cba-4427-87fc-57b9a4b10d00");
      /// <summary>
      /// Layer for dropping IPv6 datagram (connectionless network) packets arriving on a network interface card (NIC) before passing to local transport protocols like TCP or UDP.
      /// </summary>
      public static readonly Guid DATAGRAM_DATA_V6_DISCARD = new Guid("09d1dfe1-9b86-4a42-be9d-8c315b92a5d0");
      // The [IN| OUT ]BOUND_ICMP_ERROR_V layer is invoked when a message arrives on a receive, send operation of an ICMP or ICMPv2 socket.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 error messages received from or due to ICMP operations.
      /// </summary>
      public static readonly Guid INBOUND_ICMP_ERROR_V4 = new Guid("61499990-3cb6-4e84-b950-53b94b6964f3");
      /// <summary>
      /// Layer for dropping IPv4 error messages received from or due to ICMP operations.
      /// </summary>
      public static readonly Guid INBOUND_ICMP_ERROR_V4_DISCARD = new Guid("a6b17075-ebaf-4053-a4e7-213c8121ede5");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 error messages received from or due to ICMPv2 operations.
      /// </summary>
      public static readonly Guid INBOUND_ICMP_ERROR_V6 = new Guid("65f9bdff-3b2d-4e5d-b8c6-c720651fe898");
      /// <summary>
      /// Layer for dropping IPv6 error messages received from or due to ICMPv2 operations.
      /// </summary>
      public static readonly Guid INBOUND_ICMP_ERROR_V6_DISCARD = new Guid("a6e7ccc0-08fb-468d-a472-9771d5595e09");
      /// <summary>
      /// Layer for monitoring or modifying outbound IPv4 error messages received from or due to ICMP operations.
      /// </summary>
      public static readonly Guid OUTBOUND_ICMP_ERROR_V4 = new Guid("41390100-564c-4b32-bc1d-718048354d7c");
      /// <summary>
      /// Layer for dropping outbound IPv4 error messages received from or due to ICMP operations.
      /// </summary>
      public static readonly Guid OUTBOUND_ICMP_ERROR_V4_DISCARD = new Guid("b3598d36-0561-4588-a6bf-e955e3f6264b");
      /// <summary>
      /// Layer for monitoring or modifying outbound IPv6 error messages received from or due to ICMPv2 operations.
      /// </summary>
      public static readonly Guid OUTBOUND_ICMP_ERROR_V6 = new Guid("7fb03b60-7b8d-4dfa-badd-980176fc4e12");
      /// <summary>
      /// Layer for dropping outbound IPv6 error messages received from or due to ICMPv2 operations.
      /// </summary>
      public static readonly Guid OUTBOUND_ICMP_ERROR_V6_DISCARD = new Guid("65f2e647-8d0c-4f47-b19b-33a4d3f1357c");
      // The ALE_RESOURCE_ASSIGNMENT_V layer is invoked when a transport endpoint is bound to either a listen or connect socket.
      // The ALE_RESOURCE_ASSIGNMENT_V layer is invoked by the application layer enforcement (ALE) facility when any transport endpoint is bound to either a listen or connect socket.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 assignment by a resource mechanism.
      /// </summary>
      public static readonly Guid ALE_RESOURCE_ASSIGNMENT_V4 = new Guid("1247d66d-0b60-4a15-8d44-7155d0f53a0c");
      /// <summary>
      /// Layer for dropping IPv4 assignment by a resource mechanism.
      /// </summary>
      public static readonly Guid ALE_RESOURCE_ASSIGNMENT_V4_DISCARD = new Guid("0b5812a2-c3ff-4eca-b88d-c79e20ac6322");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 assignment by a resource mechanism.
      /// </summary>
      public static readonly Guid ALE_RESOURCE_ASSIGNMENT_V6 = new Guid("55a650e1-5f0a-4eca-a653-88f53b26aa8c");
      /// <summary>
      /// Layer for dropping IPv6 assignment by a resource mechanism.
      /// </summary>
      public static readonly Guid ALE_RESOURCE_ASSIGNMENT_V6_DISCARD = new Guid("cbc998bb-c51f-4c1a-bb4f-9775fcacab2f");
      // The ALE_AUTH_LISTEN_V layer is invoked when a transport endpoint calls the listen function of a socket.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 local listening operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_LISTEN_V4 = new Guid("88bb5dad-76d7-4227-9c71-df0a3ed7be7e");
      /// <summary>
      /// Layer for dropping IPv4 local listening operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_LISTEN_V4_DISCARD = new Guid("371dfada-9f26-45fd-b4eb-c29eb212893f");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 local listening operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_LISTEN_V6 = new Guid("7ac9de24-17dd-4814-b4bd-a9fbc95a321b");
      /// <summary>
      /// Layer for dropping IPv6 local listening operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_LISTEN_V6_DISCARD = new Guid("60703b07-63c8-48e9-ada3-12b1af40a617");
      // The ALE_AUTH_RECV_ACCEPT_V layer is invoked when an endpoint passively accepts an incoming data flow.
      // The ALE_AUTH_RECV_ACCEPT_V layer is invoked by the application layer enforcement (ALE) facility when an endpoint passively accepts an incoming data flow. This is performed by TCP-type transports only.
      // This layer performs incoming connect authorization.
      /// <summary>
      /// Layer for monitoring or modifying inbound IPv4 TCP accept operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_RECV_ACCEPT_V4 = new Guid("e1cd9fe7-f4b5-4273-96c0-592e487b8650");
      /// <summary>
      /// Layer for dropping inbound IPv4 TCP accept operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_RECV_ACCEPT_V4_DISCARD = new Guid("9eeaa99b-bd22-4227-919f-0073c63357b1");
      /// <summary>
      /// Layer for monitoring or modifying inbound IPv6 TCP accept operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_RECV_ACCEPT_V6 = new Guid("a3b42c97-9f04-4672-b87e-cee9c483257f");
      /// <summary>
      /// Layer for dropping inbound IPv6 TCP accept operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_RECV_ACCEPT_V6_DISCARD = new Guid("89455b97-dbe1-453f-a224-13da895af396");
      // The ALE_AUTH_CONNECT_V layer is invoked when an endpoint initiates a connect operation to the exterior.
      // The ALE_AUTH_CONNECT_V layer is invoked by the application layer enforcement (ALE) facility when a remote connection to an edge endpoint occurs prior to performing the connect operation.
      // The ALE_AUTH_CONNECT_V allow the process of authorizing actively connected inbound or outbound data flow.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 outbound connect operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_CONNECT_V4 = new Guid("c38d57d1-05a7-4c33-904f-7fbceee60e82");
      /// <summary>
      /// Layer for dropping IPv4 outbound connect operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_CONNECT_V4_DISCARD = new Guid("d632a801-f5ba-4ad6-96e3-607017d9836a");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 outbound connect operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_CONNECT_V6 = new Guid("4a72393b-319f-44bc-84c3-ba54dcb3b6b4");
      /// <summary>
      /// Layer for dropping IPv6 outbound connect operations.
      /// </summary>
      public static readonly Guid ALE_AUTH_CONNECT_V6_DISCARD = new Guid("c97bc3b8-c9a3-4e33-8695-8e17aad4de09");
      // The ALE_FLOW_ESTABLISHED_V layer is invoked when a data flow is created or destroyed.
      // The ALE_FLOW_ESTABLISHED_V layer is invoked by the application layer enforcement (ALE) facility when the flow of data on a local endpoint is created, placed in read-only mode, or destroyed.
      // The ALE_FLOW_ESTABLISHED_V allow the process of authorizing flow data transfer used in an audit scenario.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 connection flow state.
      /// </summary>
      public static readonly Guid ALE_FLOW_ESTABLISHED_V4 = new Guid("af80470a-5596-4c13-9992-539e6fe57967");
      /// <summary>
      /// Layer for dropping IPv4 connection flow state.
      /// </summary>
      public static readonly Guid ALE_FLOW_ESTABLISHED_V4_DISCARD = new Guid("146ae4a9-a1d2-4d43-a31a-4c42682b8e4f");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 connection flow state.
      /// </summary>
      public static readonly Guid ALE_FLOW_ESTABLISHED_V6 = new Guid("7021d2b3-dfa4-406e-afeb-6afaf7e70efd");
      /// <summary>
      /// Layer for dropping IPv6 connection flow state.
      /// </summary>
      public static readonly Guid ALE_FLOW_ESTABLISHED_V6_DISCARD = new Guid("46928636-bbca-4b76-941d-0fa7f5d7d372");
      // The [IN|OUT]BOUND_MAC_FRAME_802_3 layers are invoked after packet is received and prior to transmit on a NIC.
      /// <summary>
      /// Layer for monitoring or modifying inbound 802.3 layer 2 (L2) frames on receive via NDIS before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid INBOUND_MAC_FRAME_802_3 = new Guid("effb7edb-0055-4f9a-a23a-4ff8131ad191");
      /// <summary>
      /// Layer for monitoring or modifying outbound 802.3 layer 2 (L2) frames on send via NDIS before passing to NIC hardware.
      /// </summary>
      public static readonly Guid OUTBOUND_MAC_FRAME_802_3 = new Guid("694673bc-d6db-4870-adee-0acdbdb7f4b2");
      /// <summary>
      /// The IPsec and IKE layers are declared as V4/V6 pairs like the other layers. A filter must
      /// use the layer that matches the address family it targets.
      /// </summary>
      public static readonly Guid IPSEC_KM_DEMUX_V4 = new Guid("f02b1526-a459-4a51-b9e3-759de52b9d2c");
      public static readonly Guid IPSEC_KM_DEMUX_V6 = new Guid("2f755cf6-2fd4-4e88-b3e4-a91bca495235");
      public static readonly Guid IPSEC_V4 = new Guid("eda65c74-610d-4bc5-948f-3c4f89556867");
      public static readonly Guid IPSEC_V6 = new Guid("13c48442-8d87-4261-9a29-59d2abc348b4");
      public static readonly Guid IKEEXT_V4 = new Guid("b14b7bdb-dbbd-473e-bed4-8b4708d4f270");
      public static readonly Guid IKEEXT_V6 = new Guid("b64786b3-f687-4eb9-89d2-8ef32acdabe2");
      // The RPC_UM layer is invoked when an RPC over TCP operation is attempted.
      /// <summary>
      /// Layer for monitoring or modifying RPC filters based on user-mode process information.
      /// </summary>
      public static readonly Guid RPC_UM = new Guid("75a89dda-95e4-40f3-adc7-7688a9c847e1");
      /// <summary>
      /// Layer for monitoring or modifying connections to the target RPC endpoint (EP).
      /// </summary>
      public static readonly Guid RPC_EPMAP = new Guid("9247bc61-eb07-47ee-872c-bfd78bfd1616");
      // The RPC_EP_ADD layer is invoked when an RPC server attempts to register an endpoint with the end point mapper.
      /// <summary>
      /// Layer for monitoring or modifying new entries to the local endpoint mapper (EPM).
      /// </summary>
      public static readonly Guid RPC_EP_ADD = new Guid("618dffc7-c450-4943-95db-99b4c16a55d4");
      // The RPC_PROXY_CONN layer is invoked when an RPC server establishes an auth connection to the RPC Proxy.
      public static readonly Guid RPC_PROXY_CONN = new Guid("94a4b50b-ba5c-4f27-907a-229fac0c2a7a");
      // The RPC_PROXY_IF layer is invoked when an RPC client makes the connection to a server.
      /// <summary>
      /// Layer for monitoring or modifying connections that use the RPC Proxy.
      /// </summary>
      public static readonly Guid RPC_PROXY_IF = new Guid("f8a38615-e12c-41ac-98df-121ad981aade");
      // The KM_AUTHORIZATION layer is invoked whenever an kernel-mode IPsec process attempts to create an outbound SA.
      public static readonly Guid KM_AUTHORIZATION = new Guid("4aa226e9-9020-45fb-956a-c0249d841195");
      /// <summary>
      /// Layer for monitoring or modifying entries in the local DNS name resolution cache.
      /// </summary>
      public static readonly Guid NAME_RESOLUTION_CACHE_V4 = new Guid("0c2aa681-905b-4ccd-a467-4dd811d07b7b");
      /// <summary>
      /// Layer for monitoring or modifying entries in the local DNS name resolution cache.
      /// </summary>
      public static readonly Guid NAME_RESOLUTION_CACHE_V6 = new Guid("92d592fa-6b01-434a-9dea-d1e96ea97da9");
      // The ALE_RESOURCE_RELEASE_V layer is invoked when a resource assignment is torn down.
      public static readonly Guid ALE_RESOURCE_RELEASE_V4 = new Guid("74365cce-ccb0-401a-bfc1-b89934ad7e15");
      /// <summary>
      /// The V4/V6 pairs here have no DISCARD counterparts in this class.
      /// </summary>
      public static readonly Guid ALE_RESOURCE_RELEASE_V6 = new Guid("f4e5ce80-edcc-4e13-8a2f-b91454bb057b");
      // The ALE_ENDPOINT_CLOSURE_V layer is invoked when a transport endpoint is closed.
      public static readonly Guid ALE_ENDPOINT_CLOSURE_V4 = new Guid("b4766427-e2a2-467a-bd7e-dbcd1bd85a09");
      public static readonly Guid ALE_ENDPOINT_CLOSURE_V6 = new Guid("bb536ccd-4755-4ba9-9ff7-f9edf8699c7b");
      // The ALE_CONNECT_REDIRECT_V layer is invoked when a endpoint attempts to initiate or accept a connection.
      // The ALE_CONNECT_REDIRECT_V layer is invoked by the application layer enforcement (ALE) facility when an endpoint attempts to initiate or accept a connection.
      // This layer allows remote address:port redirection prior to authorization.
      public static readonly Guid ALE_CONNECT_REDIRECT_V4 = new Guid("c6e63c8c-b784-4562-aa7d-0a67cfcaf9a3");
      public static readonly Guid ALE_CONNECT_REDIRECT_V6 = new Guid("587e54a7-8046-42ba-a0aa-b716250fc7fd");
      // The ALE_BIND_REDIRECT_V layer is invoked when a endpoint attempts to issue a bind() operation with INADDR_ANY for port or wildcard for IP address.
      // The ALE_BIND_REDIRECT_V layer is invoked by the application layer enforcement (ALE) facility when a transport endpoint attempts to issue a bind() method call with INADDR_ANY for port or wildcard for IP address.
      // This layer allows local address:port redirection prior to authorization.
      /// <summary>
      /// Layer for monitoring or modifying IPv4 bind operations.
      /// </summary>
      public static readonly Guid ALE_BIND_REDIRECT_V4 = new Guid("66978cad-c704-42ac-86ac-7c1a231bd253");
      /// <summary>
      /// Layer for monitoring or modifying IPv6 bind operations.
      /// </summary>
      public static readonly Guid ALE_BIND_REDIRECT_V6 = new Guid("bef02c9c-606b-4536-8c26-1c2fc7b631d4");
      // The STREAM_PACKET_V layers are invoked with a stream of data for UDP and TCP connections and never invoked for connectionless protocols like ICMP
      // You can use stream packet layers to inspect and block existing TCP or UDP streams. The packets contain the bytes that are in a TCP stream, without reassembly. Some of the bytes might be duplicated, missing, or out of order. They allow Windows Filtering Platform applications to do detailed stream inspection and modification.
      public static readonly Guid STREAM_PACKET_V4 = new Guid("af52d8ec-cb2d-44e5-ad92-f8dc38d2eb29");
      public static readonly Guid STREAM_PACKET_V6 = new Guid("779a8ca3-f099-468f-b5d4-83535c461c02");
    }

    /// <summary>
    /// See https://msdn.microsoft.com/en-us/library/windows/desktop/aa364915(v=vs.85).aspx
    /// </summary>
    public static class FWPM_SUBLAYER
    {
      /// <summary>
      /// Sub-layer reserved for internal use by Windows 7 and later ALE authorization connect layer (ALE_AUTH_CONNECT_V[46]) filters for certain RPC/COM traffic.
      /// </summary>
      public static readonly Guid RPC_AUDIT = new Guid("758c84f4-fb48-4de9-9aeb-3ed9551ab1fd");
      /// <summary>
      /// Sub-layer reserved for internal use by the IPsec driver to host implied filters for forwarding inbound packets through IPsec tunnels.
      /// </summary>
      public static readonly Guid IPSEC_TUNNEL = new Guid("83f299ed-9ff4-4967-aff4-c309f4dab827");
      public static readonly Guid UNIVERSAL = new Guid("eebecc03-ced4-4380-819a-2734397b2b74");
      public static readonly Guid LIPS = new Guid("1b75c0ce-ff60-4711-a70f-b4958cc3b2d0");
      public static readonly Guid SECURE_SOCKET = new Guid("15a66e17-3f3c-4f7b-aa6c-812aa613dd82");
      public static readonly Guid TCP_CHIMNEY_OFFLOAD = new Guid("337608b9-b7d5-4d5f-82f9-3618618bc058");
      /// <summary>
      /// Sub-layer reserved for internal use by the WFP inspection layer. This sub-layer hosts filters that forwards packets to the inspection provider.
      /// </summary>
      public static readonly Guid INSPECTION = new Guid("877519e1-e6a9-41a5-81b4-8c4f118e4a60");
      public static readonly Guid TEREDO = new Guid("ba69dc66-5176-4979-9c89-26a7b46a8327");
      /// <summary>
      /// Alias of TEREDO, so both names hold the same GUID. Static field initializers run in
      /// textual order, so this line must stay below TEREDO. If it were moved above, it would copy
      /// a Guid that has not been assigned yet and is still Guid.Empty.
      /// </summary>
      public readonly static Guid EDGE_TRAVERSAL = FWPM_SUBLAYER.TEREDO;
      public static readonly Guid IPSEC_FORWARD_OUTBOUND_TUNNEL = new Guid("a5082e73-8f71-4559-8a9a-101cea04ef87");
      public static readonly Guid IPSEC_DOSP = new Guid("e076d572-5d3d-48ef-802b-909eddb098bd");
    }

    /// <summary>
    /// Condition field keys for FWPM_FILTER_CONDITION0.fieldKey. Several names here hold the same
    /// GUID. For example, INTERFACE_LUID and IP_LOCAL_INTERFACE are built from the same string, and
    /// ICMP_TYPE equals IP_LOCAL_PORT. A filter that uses both names of a pair in one condition set
    /// therefore tests the same field twice.
    /// </summary>
    public static class FWPM_CONDITION
    {
      /// <summary>
      /// Ethernet hardware destination address of layer 2 frame before passing to upper protocol layers. Note that broadcast/multicast frames cause multiple indications.
      /// </summary>
      public static readonly Guid ETHER_DESTINATION_ADDRESS = new Guid("d999e981-7948-4c8e-b742-c84e3b678f8f");
      /// <summary>
      /// Ethernet hardware source address of layer 2 frame on receive via NDIS before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid ETHER_SOURCE_ADDRESS = new Guid("408f2ed4-3a70-4b4d-92a6-415ac20e2f12");
      /// <summary>
      /// Ethernet hardware address type of layer 2 frame before passing to upper protocol layers. This condition can be used to determine whether a frame is broadcast/multicast or unicast.
      /// </summary>
      public static readonly Guid ETHER_ADDRESS_TYPE = new Guid("ad2a4e10-e9e9-4e27-9cfa-fd3e5d184c11");
      /// <summary>
      /// Ethernet encapsulation method of layer 2 frame on receive before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid ETHER_ENCAP_METHOD = new Guid("a38e51e9-0ac5-44eb-9387-a1c75b576e82");
      /// <summary>
      /// Ethernet type of layer 2 frame before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid ETHER_TYPE = new Guid("fd08948d-a219-4d52-bb98-1a5540ee7b4e");
      /// <summary>
      /// Ethernet 802.2 SNAP IEEE defined control value of layer 2 frame before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid ETHER_SNAP_CONTROL = new Guid("c45f5381-0caf-47d0-b96c-238acb17806b");
      /// <summary>
      /// Ethernet 802.2 SNAP OUI of layer 2 frame before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid ETHER_SNAP_OUI = new Guid("af37332e-d7dc-4a69-9f4e-3d683ab7365b");
      /// <summary>
      /// Ethernet 802.2 SNAP vendor OUI of layer 2 frame before passing to upper protocol layers.
      /// </summary>
      public static readonly Guid ETHER_VLAN_TAG = new Guid("938eab21-3618-4e64-9ca5-2141ebda1ca2");
      /// <summary>
      /// Layer 2 interface LUID for which network packets should be indicated. For inbound traffic, this represents the arrival interface. For outbound packets, this represents the forward interface.
      /// Same value as IP_LOCAL_INTERFACE.
      /// </summary>
      public readonly static Guid INTERFACE_LUID = new Guid("4cd62a49-59c3-4969-b7f3-bda5d32890a4");
      /// <summary>
      /// Local IPv4 or IPv6 address of connection for which network packets should be indicated.
      /// </summary>
      public static readonly Guid IP_LOCAL_ADDRESS = new Guid("d9ee00de-c1ef-4617-bfe3-ffd8f5a08957");
      /// <summary>
      /// Remote IPv4 or IPv6 address of connection for which network packets should be indicated.
      /// </summary>
      public static readonly Guid IP_REMOTE_ADDRESS = new Guid("b235ae9a-1d64-49b8-a44c-5ff3d9095045");
      /// <summary>
      /// Source IPv4 or IPv6 address of received network packet.
      /// </summary>
      public static readonly Guid IP_SOURCE_ADDRESS = new Guid("ae96897e-2e94-4bc9-b313-b27ee80e574d");
      /// <summary>
      /// Destination IPv4 or IPv6 address of network packet to send.
      /// </summary>
      public static readonly Guid IP_DESTINATION_ADDRESS = new Guid("2d79133b-b390-45c6-8699-acaceaafed33");
      /// <summary>
      /// Local IPv4 or IPv6 address type of path for the packet being indicated. This is unicast, broadcast, or multicast address type for local IPv4 or IPv6 address.
      /// </summary>
      public static readonly Guid IP_LOCAL_ADDRESS_TYPE = new Guid("6ec7f6c4-376b-45d7-9e9c-d337cedcd237");
      /// <summary>
      /// Destination IPv4 or IPv6 address type of path for the packet being indicated. This is unicast, broadcast, or multicast address type for the destination IPv4 or IPv6 address.
      /// </summary>
      public static readonly Guid IP_DESTINATION_ADDRESS_TYPE = new Guid("1ec1b7c9-4eea-4f5e-b9ef-76beaaaf17ee");
      /// <summary>
      /// Next hop IPv4 or IPv6 address of path for network packet being indicated.
      /// </summary>
      public static readonly Guid IP_NEXTHOP_ADDRESS = new Guid("eabe448a-a711-4d64-85b7-3f76b65299c7");
      /// <summary>
      /// Layer 2 interface LUID through which network packets are destined. This is intended for truly local communication. Forwarded traffic shouldn't use IP_LOCAL_INTERFACE.
      /// </summary>
      public static readonly Guid IP_LOCAL_INTERFACE = new Guid("4cd62a49-59c3-4969-b7f3-bda5d32890a4");
      /// <summary>
      /// Layer 2 interface LUID for packet arrival interface for network packets being indicated.
      /// </summary>
      public static readonly Guid IP_ARRIVAL_INTERFACE = new Guid("618a9b6d-386b-4136-ad6e-b51587cfb1cd");
      /// <summary>
      /// Layer 2 media type of arrival interface of network packet.
      /// </summary>
      public static readonly Guid ARRIVAL_INTERFACE_TYPE = new Guid("89f990de-e798-4e6d-ab76-7c9558292e6f");
      /// <summary>
      /// Tunnel type of the arrival interface of network packet.
      /// </summary>
      public static readonly Guid ARRIVAL_TUNNEL_TYPE = new Guid("511166dc-7a8c-4aa7-b533-95ab59fb0340");
      /// <summary>
      /// Index of arrival interface of network packet.
      /// </summary>
      public static readonly Guid ARRIVAL_INTERFACE_INDEX = new Guid("cc088db3-1792-4a71-b0f9-037d21cd828b");
      /// <summary>
      /// Index of next hop sub-interface for next hop interface of receive network packet.
      /// </summary>
      public static readonly Guid NEXTHOP_SUB_INTERFACE_INDEX = new Guid("ef8a6122-0577-45a7-9aaf-825fbeb4fb95");
      /// <summary>
      /// Layer 2 interface LUID for path for network packet being indicated; that is, network interface of next hop for the network packet being indicated.
      /// </summary>
      public static readonly Guid IP_NEXTHOP_INTERFACE = new Guid("93ae8f5b-7f6f-4719-98c8-14e97429ef04");
      /// <summary>
      /// Layer 2 media type of next hop network interface of back-end network packet.
      /// </summary>
      public static readonly Guid NEXTHOP_INTERFACE_TYPE = new Guid("97537c6c-d9a3-4767-a381-e942675cd920");
      /// <summary>
      /// Layer 2 virtual NIC media type of next hop network interface of back-end network packet.
      /// </summary>
      public static readonly Guid NEXTHOP_TUNNEL_TYPE = new Guid("72b1a111-987b-4720-99dd-c7c576fa2d4c");
      /// <summary>
      /// Index of next hop network interface of back-end network packet.
      /// </summary>
      public static readonly Guid NEXTHOP_INTERFACE_INDEX = new Guid("138e6888-7ab8-4d65-9ee8-0591bcf6a494");
      /// <summary>
      /// Globally unique identifier of the interface profile that uniquely identifies the type of the interface before changes are made to the interface by WFP callouts.
      /// </summary>
      public static readonly Guid ORIGINAL_PROFILE_ID = new Guid("46ea1551-2255-492b-8019-aabeee349f40");
      /// <summary>
      /// Globally unique identifier of the interface profile that uniquely identifies the type of the interface after changes were done to the interface by callouts invoked by WFP clients.
      /// </summary>
      public static readonly Guid CURRENT_PROFILE_ID = new Guid("ab3033c9-c0e3-4759-937d-5758c65d4ae3");
      /// <summary>
      /// Globally unique identifier of the interface profile that uniquely identifies the type of the local interface when layer 4 inspection is disabled - that is, FWP_CONDITION_FLAGS_NONE is set for the FWPS_INCOMING_VALUES0 structure.
      /// </summary>
      public static readonly Guid LOCAL_INTERFACE_PROFILE_ID = new Guid("4ebf7562-9f18-4d06-9941-a7a625744d71");
      /// <summary>
      /// Globally unique identifier of the interface profile that uniquely identifies the type of arrival interface when layer 4 inspection is disabled.
      /// </summary>
      public static readonly Guid ARRIVAL_INTERFACE_PROFILE_ID = new Guid("cdfe6aab-c083-4142-8679-c08f95329c61");
      /// <summary>
      /// Globally unique identifier of the interface profile that uniquely identifies the type of next hop interface when layer 4 inspection is disabled.
      /// </summary>
      public static readonly Guid NEXTHOP_INTERFACE_PROFILE_ID = new Guid("d7ff9a56-cdaa-472b-84db-d23963c1d1bf");
      /// <summary>
      /// Originator of the reauthorization request at the ALE_AUTH_CONNECT_V[46] layer.
      /// </summary>
      public static readonly Guid REAUTHORIZE_REASON = new Guid("11205e8c-11ae-457a-8a44-477026dd764a");
      /// <summary>
      /// ICMP type of the original packet embedded in the ICMP error message.
      /// </summary>
      public static readonly Guid ORIGINAL_ICMP_TYPE = new Guid("076dfdbe-c56c-4f72-ae8a-2cfe7e5c8286");
      /// <summary>
      /// Globally unique identifier of the physical interface of the arrival interface.
      /// </summary>
      public static readonly Guid IP_PHYSICAL_ARRIVAL_INTERFACE = new Guid("da50d5c8-fa0d-4c89-b032-6e62136d1e96");
      /// <summary>
      /// Globally unique identifier of the physical interface of the next hop interface.
      /// </summary>
      public static readonly Guid IP_PHYSICAL_NEXTHOP_INTERFACE = new Guid("f09bd5ce-5150-48be-b098-c25152fb1f92");
      /// <summary>
      /// A 32-bit unsigned integer set by WFP clients to identify configuration changes for an interface. WFP guarantees the order of interface configuration changes, such as adding an IP address to an existing interface, in relationship to network traffic. WFP clients interpret the interface quarantine epoch.
      /// </summary>
      public static readonly Guid INTERFACE_QUARANTINE_EPOCH = new Guid("cce68d5e-053b-43a8-9a6f-33384c28e4f6");
      /// <summary>
      /// The type of the local interface.
      /// </summary>
      public static readonly Guid INTERFACE_TYPE = new Guid("daf8cd14-e09e-4c93-a5ae-c5c13b73ffca");
      /// <summary>
      /// The type of the local interface; same as INTERFACE_TYPE.
      /// </summary>
      public readonly static Guid LOCAL_INTERFACE_TYPE = FWPM_CONDITION.INTERFACE_TYPE;
      /// <summary>
      /// The tunnel type of the local interface.
      /// </summary>
      public static readonly Guid TUNNEL_TYPE = new Guid("77a40437-8779-4868-a261-f5a902f1c0cd");
      /// <summary>
      /// The tunnel type of the local interface; same as TUNNEL_TYPE.
      /// </summary>
      public readonly static Guid LOCAL_TUNNEL_TYPE = FWPM_CONDITION.TUNNEL_TYPE;
      /// <summary>
      /// The forwarded interface of the local interface.
      /// </summary>
      public static readonly Guid IP_FORWARD_INTERFACE = new Guid("1076b8a5-6323-4c5e-9810-e8d3fc9e6136");
      /// <summary>
      /// IP protocol number. This is associated directly to the local endpoint at the ALE_AUTH_CONNECT_V[46] layer and indirectly to the remote endpoint at other layers.
      /// </summary>
      public static readonly Guid IP_PROTOCOL = new Guid("3971ef2b-623e-4f9a-8cb1-6e79b806b9a7");
      /// <summary>
      /// Local TCP, UDP, or other transport layer port number.
      /// </summary>
      public static readonly Guid IP_LOCAL_PORT = new Guid("0c1ba1af-5765-453f-af22-a8f791ac775b");
      /// <summary>
      /// ICMP message type of network packets being indicated. FWPM_CONDITION_ICMP_TYPE is mandatory for any ICMP support by IPsec. This value is same as IP_LOCAL_PORT. The type field directly maps to the type field of the ICMPv6 header.
      /// </summary>
      public readonly static Guid ICMP_TYPE = FWPM_CONDITION.IP_LOCAL_PORT;
      /// <summary>
      /// Local TCP, UDP, or other transport layer port of origin that typically indicates the client/source of the connection.
      /// </summary>
      public static readonly Guid IP_REMOTE_PORT = new Guid("c35a604d-d22b-4e1a-91b4-68f674ee674b");
      /// <summary>
      /// Error or code field in an ICMP echo reply message (that is, type 0).
      /// </summary>
      public readonly static Guid ICMP_CODE = FWPM_CONDITION.IP_REMOTE_PORT;
      /// <summary>
      /// Remote IPv4 or IPv6 address of connection for which network packets should be indicated.
      /// </summary>
      public static readonly Guid EMBEDDED_LOCAL_ADDRESS_TYPE = new Guid("4672a468-8a0a-4202-abb4-849e92e66809");
      /// <summary>
      /// Remote IPv4 or IPv6 address of connection for which network packets should be indicated.
      /// </summary>
      public static readonly Guid EMBEDDED_REMOTE_ADDRESS = new Guid("77ee4b39-3273-4671-b63b-ab6feb66eeb6");
      /// <summary>
      /// IP protocol number. This value is same as IP_PROTOCOL but for the remote endpoint.
      /// </summary>
      public static readonly Guid EMBEDDED_PROTOCOL = new Guid("07784107-a29e-4c7b-9ec7-29c44afafdbc");
      /// <summary>
      /// Remote TCP, UDP, or other transport layer port number.
      /// </summary>
      public static readonly Guid EMBEDDED_LOCAL_PORT = new Guid("bfca394d-acdb-484e-b8e6-2aff79757345");
      /// <summary>
      /// Local IP protocol port number.
      /// </summary>
      public static readonly Guid EMBEDDED_REMOTE_PORT = new Guid("cae4d6a1-2968-40ed-a4ce-547160dda88d");
      /// <summary>
      /// The alias fields further down in this class copy fields declared above them. Keep each
      /// original above its alias, because static initializers run in declaration order.
      /// </summary>
      public static readonly Guid FLAGS = new Guid("632ce23b-5167-435c-86d7-e903684aa80c");
      /// <summary>
      /// Direction of packet helps filtering apply independently to inbound and outbound packets. Filter weight can help apply different rules to two different directions.
      /// </summary>
      public static readonly Guid DIRECTION = new Guid("8784c146-ca97-44d6-9fd1-19fb1840cbf7");
      /// <summary>
      /// Layer 2 interface index.
      /// </summary>
      public static readonly Guid INTERFACE_INDEX = new Guid("667fd755-d695-434a-8af5-d3835a1259bc");
      /// <summary>
      /// Layer 2 interface index; same as INTERFACE_INDEX.
      /// </summary>
      public readonly static Guid LOCAL_INTERFACE_INDEX = FWPM_CONDITION.INTERFACE_INDEX;
      /// <summary>
      /// The sub-interface index.
      /// </summary>
      public static readonly Guid SUB_INTERFACE_INDEX = new Guid("0cd42473-d621-4be3-ae8c-72a348d283e1");
      /// <summary>
      /// Copies SUB_INTERFACE_INDEX, which is declared just above. Moving this line higher would
      /// leave it as Guid.Empty.
      /// </summary>
      public readonly static Guid ARRIVAL_SUB_INTERFACE_INDEX = FWPM_CONDITION.SUB_INTERFACE_INDEX;
      public static readonly Guid SOURCE_INTERFACE_INDEX = new Guid("2311334d-c92d-45bf-9496-edf447820e2d");
      public static readonly Guid SOURCE_SUB_INTERFACE_INDEX = new Guid("055edd9d-acd2-4361-8dab-f9525d97662f");
      public static readonly Guid DESTINATION_INTERFACE_INDEX = new Guid("35cf6522-4139-45ee-a0d5-67b80949d879");
      public static readonly Guid DESTINATION_SUB_INTERFACE_INDEX = new Guid("2b7d4399-d4c7-4738-a2f5-e994b43da388");
      public static readonly Guid ALE_APP_ID = new Guid("d78e1e87-8644-4ea5-9437-d809ecefc971");
      public static readonly Guid ALE_USER_ID = new Guid("af043a0a-b34d-4f86-979c-c90371af6e66");
      public static readonly Guid ALE_REMOTE_USER_ID = new Guid("f63073b7-0189-4ab0-95a4-6123cbfab862");
      public static readonly Guid ALE_REMOTE_MACHINE_ID = new Guid("1aa47f51-7f93-4508-a271-81abb00c9cab");
      public static readonly Guid ALE_PROMISCUOUS_MODE = new Guid("1c974776-7182-46e9-afd3-b02910e30334");
      public static readonly Guid ALE_SIO_FIREWALL_SYSTEM_PORT = new Guid("b9f4e088-cb98-4efb-a2c7-ad07332643db");
      /// <summary>
      /// Copies ALE_SIO_FIREWALL_SYSTEM_PORT from the previous line, so the two names always
      /// compare equal.
      /// </summary>
      public readonly static Guid ALE_SIO_FIREWALL_SOCKET_PROPERTY = FWPM_CONDITION.ALE_SIO_FIREWALL_SYSTEM_PORT;
      public static readonly Guid ALE_REAUTH_REASON = new Guid("b482d227-1979-4a98-8044-18bbe6237542");
      public static readonly Guid ALE_NAP_CONTEXT = new Guid("46275a9d-c03f-4d77-b784-1c57f4d02753");
      public static readonly Guid KM_AUTH_NAP_CONTEXT = new Guid("35d0ea0e-15ca-492b-900e-97fd46352cce");
      public static readonly Guid REMOTE_USER_TOKEN = new Guid("9bf0ee66-06c9-41b9-84da-288cb43af51f");
      public static readonly Guid RPC_IF_UUID = new Guid("7c9c7d9f-0075-4d35-a0d1-8311c4cf6af1");
      public static readonly Guid RPC_IF_VERSION = new Guid("eabfd9b7-1262-4a2e-adaa-5f96f6fe326d");
      public static readonly Guid RPC_IF_FLAG = new Guid("238a8a32-3199-467d-871c-272621ab3896");
      public static readonly Guid DCOM_APP_ID = new Guid("ff2e7b4d-3112-4770-b636-4d24ae3a6af2");
      public static readonly Guid IMAGE_NAME = new Guid("d024de4d-deaa-4317-9c85-e40ef6e140c3");
      public static readonly Guid RPC_PROTOCOL = new Guid("2717bc74-3a35-4ce7-b7ef-c838fabdec45");
      public static readonly Guid RPC_AUTH_TYPE = new Guid("daba74ab-0d67-43e7-986e-75b84f82f594");
      public static readonly Guid RPC_AUTH_LEVEL = new Guid("e5a0aed5-59ac-46ea-be05-a5f05ecf446e");
      public static readonly Guid SEC_ENCRYPT_ALGORITHM = new Guid("0d306ef0-e974-4f74-b5c7-591b0da7d562");
      public static readonly Guid SEC_KEY_SIZE = new Guid("4772183b-ccf8-4aeb-bce1-c6c6161c8fe4");
      public static readonly Guid IP_LOCAL_ADDRESS_V4 = new Guid("03a629cb-6e52-49f8-9c41-5709633c09cf");
      public static readonly Guid IP_LOCAL_ADDRESS_V6 = new Guid("2381be84-7524-45b3-a05b-1e637d9c7a6a");
      public static readonly Guid PIPE = new Guid("1bd0741d-e3df-4e24-8634-762046eef6eb");
      public static readonly Guid IP_REMOTE_ADDRESS_V4 = new Guid("1febb610-3bcc-45e1-bc36-2e067e2cb186");
      public static readonly Guid IP_REMOTE_ADDRESS_V6 = new Guid("246e1d8c-8bee-4018-9b98-31d4582f3361");
      public static readonly Guid PROCESS_WITH_RPC_IF_UUID = new Guid("e31180a8-bbbd-4d14-a65e-7157b06233bb");
      public static readonly Guid RPC_EP_VALUE = new Guid("dccea0b9-0886-4360-9c6a-ab043a24fba9");
      public static readonly Guid RPC_EP_FLAGS = new Guid("218b814a-0a39-49b8-8e71-c20c39c7dd2e");
      public static readonly Guid CLIENT_TOKEN = new Guid("c228fc1e-403a-4478-be05-c9baa4c05ace");
      public static readonly Guid RPC_SERVER_NAME = new Guid("b605a225-c3b3-48c7-9833-7aefa9527546");
      public static readonly Guid RPC_SERVER_PORT = new Guid("8090f645-9ad5-4e3b-9f9f-8023ca097909");
      public static readonly Guid RPC_PROXY_AUTH_TYPE = new Guid("40953fe2-8565-4759-8488-1771b4b4b5db");
      public static readonly Guid CLIENT_CERT_KEY_LENGTH = new Guid("a3ec00c7-05f4-4df7-91f2-5f60d91ff443");
      public static readonly Guid CLIENT_CERT_OID = new Guid("c491ad5e-f882-4283-b916-436b103ff4ad");
      public static readonly Guid NET_EVENT_TYPE = new Guid("206e9996-490e-40cf-b831-b38641eb6fcb");
      public static readonly Guid PEER_NAME = new Guid("9b539082-eb90-4186-a6cc-de5b63235016");
      public static readonly Guid REMOTE_ID = new Guid("f68166fd-0682-4c89-b8f5-86436c7ef9b7");
      public static readonly Guid AUTHENTICATION_TYPE = new Guid("eb458cd5-da7b-4ef9-8d43-7b0a840332f2");
      public static readonly Guid KM_TYPE = new Guid("ff0f5f49-0ceb-481b-8638-1479791f3f2c");
      public static readonly Guid KM_MODE = new Guid("feef4582-ef8f-4f7b-858b-9077d122de47");
      public static readonly Guid IPSEC_POLICY_KEY = new Guid("ad37dee3-722f-45cc-a4e3-068048124452");
    }

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa364919(v=vs.85).aspx
    /// </summary>
    public static class FWPM_PROVIDER
    {
      /// <summary>
      /// Key exchange service provider. This GUID is well known.
      /// </summary>
      public static readonly Guid IKEEXT = new Guid("10ad9216-ccde-456c-8b16-e9f04e60a90b");
      /// <summary>
      /// IPsec DoS protection provider. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_DOSP_CONFIG = new Guid("3c6c05a9-c05c-4bb9-8338-2327814ce8bf");
      /// <summary>
      /// TCP chimney provider. This GUID is well known.
      /// </summary>
      public static readonly Guid TCP_CHIMNEY_OFFLOAD = new Guid("896aa19e-9a34-4bcb-ae79-beb9127c84b9");
    }

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa364916(v=vs.85).aspx
    /// </summary>
    public static class FWPM_CALLOUT
    {
      // The following IPsec callout GUIDs are reserved by IPsec. IPsec registers each of these callouts.
      /// <summary>
      /// Callout for inspecting inbound IPv4 transport-mode IPsec packets destined for an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_TRANSPORT_V4 = new Guid("5132900d-5e84-4b5f-80e4-01741e81ff10");
      /// <summary>
      /// Callout for inspecting inbound IPv6 transport-mode IPsec packets destined for an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_TRANSPORT_V6 = new Guid("49d3ac92-2a6c-4dcf-955f-1c3be009dd99");
      /// <summary>
      /// Callout for inspecting outbound IPv4 transport-mode IPsec packets received from an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_OUTBOUND_TRANSPORT_V4 = new Guid("4b46bf0a-4523-4e57-aa38-a87987c910d9");
      /// <summary>
      /// Callout for inspecting outbound IPv6 transport-mode IPsec packets received from an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_OUTBOUND_TRANSPORT_V6 = new Guid("38d87722-ad83-4f11-a91f-df0fb077225b");
      /// <summary>
      /// Callout for inspecting inbound IPv4 tunnel-mode IPsec packets destined to an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_TUNNEL_V4 = new Guid("191a8a46-0bf8-46cf-b045-4b45dfa6a324");
      /// <summary>
      /// Callout for inspecting inbound IPv6 tunnel-mode IPsec packets destined to an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_TUNNEL_V6 = new Guid("80c342e3-1e53-4d6f-9b44-03df5aeee154");
      /// <summary>
      /// Callout for inspecting outbound IPv4 tunnel-mode IPsec packets received from an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_OUTBOUND_TUNNEL_V4 = new Guid("70a4196c-835b-4fb0-98e8-075f4d977d46");
      /// <summary>
      /// Callout for inspecting outbound IPv6 tunnel-mode IPsec packets received from an endpoint. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_OUTBOUND_TUNNEL_V6 = new Guid("f1835363-a6a5-4e62-b180-23db789d8da6");
      /// <summary>
      /// Callout for IPv4 datagram data layer that post packets to universal sub-layer to enforce tunnel-mode traffic is not exempt from IPsec boundary firewall specified in the policy. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_FORWARD_INBOUND_TUNNEL_V4 = new Guid("28829633-c4f0-4e66-873f-844db2a899c7");
      /// <summary>
      /// Callout for IPv6 datagram data layer that post packets to universal sub-layer to enforce tunnel-mode traffic is not exempt from IPsec boundary firewall specified in the policy. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_FORWARD_INBOUND_TUNNEL_V6 = new Guid("af50bec2-c686-429a-884d-b74443e7b0b4");
      /// <summary>
      /// Callout for IPv4 inbound forwarded packets for which the output is an IPsec tunnel. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_FORWARD_OUTBOUND_TUNNEL_V4 = new Guid("fb532136-15cb-440b-937c-1717ca320c40");
      /// <summary>
      /// Callout for IPv6 inbound forwarded packets for which the output is an IPsec tunnel. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_FORWARD_OUTBOUND_TUNNEL_V6 = new Guid("dae640cc-e021-4bee-9eb6-a48b275c8c1d");
      /// <summary>
      /// Callout GUID for ALE_AUTH_CONNECT_V4 to determine whether an additional application layer enforcement (ALE) receive and accept check is required before indicating an endpoint to receive ALE_RECV_ACCEPT callout events.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_INITIATE_SECURE_V4 = new Guid("7dff309b-ba7d-4aba-91aa-ae5c6640c944");
      /// <summary>
      /// Callout GUID for ALE_AUTH_CONNECT_V6 to determine whether an additional application layer enforcement (ALE) receive and accept check is required before indicating an endpoint to receive ALE_RECV_ACCEPT callout events.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_INITIATE_SECURE_V6 = new Guid("a9a0d6d9-c58c-474e-8aeb-3cfe99d6d53d");
      /// <summary>
      /// Callout driver GUID for Secure Sockets ALE-accepting classification of remote IPsec tunneled traffic. Clearing this callout will disable Secure Sockets. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_TUNNEL_ALE_ACCEPT_V4 = new Guid("3df6e7de-fd20-48f2-9f26-f854444cba79");
      /// <summary>
      /// Callout driver GUID for Secure Sockets ALE-accepting classification of remote IPsec tunneled traffic. Clearing this callout will disable Secure Sockets. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_INBOUND_TUNNEL_ALE_ACCEPT_V6 = new Guid("a1e392d3-72ac-47bb-87a7-0122c69434ab");
      /// <summary>
      /// Callout driver GUID for Secure Sockets ALE-connecting classification of remote IPsec tunneled traffic. Clearing this callout will disable Secure Sockets. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_ALE_CONNECT_V4 = new Guid("6ac141fc-f75d-4203-b9c8-48e6149c2712");
      /// <summary>
      /// Callout driver GUID for Secure Sockets ALE-connecting classification of remote IPsec tunneled traffic. Clearing this callout will disable Secure Sockets. This GUID is well known.
      /// </summary>
      public static readonly Guid IPSEC_ALE_CONNECT_V6 = new Guid("4c0dda05-e31f-4666-90b0-b3dfad34129a");
      /// <summary>
      /// Callout for IPv6 forwarded packets for which the output is an IPsec tunnel to enforce IPsec tunneled IPv6 traffic that is not destined for itself is protected by an IPsec transport SA. This GUID is well-known.
      /// </summary>
      public static readonly Guid IPSEC_DOSP_FORWARD_V6 = new Guid("6d08a342-db9e-4fbe-9ed2-57374ce89f79");
      /// <summary>
      /// Callout for IPv4 forwarded packets for which the output is an IPsec tunnel to enforce IPsec tunneled IPv4 traffic that is not destined for itself is protected by an IPsec transport SA. This GUID is well-known.
      /// </summary>
      public static readonly Guid IPSEC_DOSP_FORWARD_V4 = new Guid("2fcb56ec-cd37-4b4f-b108-62c2b1850a0c");
      // The following TCP Chimney Offload callout GUIDs are reserved by the TCP Chimney Offload.
      /// <summary>
      /// Callout for silently dropping inbound IPv4 transport-mode packets if TCP chimney in the auto mode. This GUID is well known.
      /// </summary>
      public static readonly Guid WFP_TRANSPORT_LAYER_V4_SILENT_DROP = new Guid("eda08606-2494-4d78-89bc-67837c03b969");
      /// <summary>
      /// Callout for silently dropping inbound IPv6 transport-mode packets if TCP chimney in the auto mode. This GUID is well known.
      /// </summary>
      public static readonly Guid WFP_TRANSPORT_LAYER_V6_SILENT_DROP = new Guid("8693cc74-a075-4156-b476-9286eece814e");
      /// <summary>
      /// Callout for performing classification of outbound IPv4 connect requests or an address change to query whether capable of supporting TCP Chimney Offload. This GUID is well known.
      /// </summary>
      public static readonly Guid TCP_CHIMNEY_CONNECT_LAYER_V4 = new Guid("f3e10ab3-2c25-4279-ac36-c30fc181bec4");
      /// <summary>
      /// Callout for performing classification of outbound IPv6 connect requests or an address change to query whether capable of supporting TCP Chimney Offload. This GUID is well known.
      /// </summary>
      public static readonly Guid TCP_CHIMNEY_CONNECT_LAYER_V6 = new Guid("39e22085-a341-42fc-a279-aec94e689c56");
      /// <summary>
      /// Callout for performing classification of inbound IPv4 connect requests or an address change to query whether capable of supporting TCP Chimney Offload. This GUID is well known.
      /// </summary>
      public static readonly Guid TCP_CHIMNEY_ACCEPT_LAYER_V4 = new Guid("e183ecb2-3a7f-4b54-8ad9-76050ed880ca");
      /// <summary>
      /// Callout for performing classification of inbound IPv6 connect requests or an address change to query whether capable of supporting TCP Chimney Offload. This GUID is well known.
      /// </summary>
      public static readonly Guid TCP_CHIMNEY_ACCEPT_LAYER_V6 = new Guid("0378cf41-bf98-4603-81f2-7f12586079f6");
      /// <summary>
      /// Callout for performing classification of outbound IPv4 connect requests using the OutTransportFlags SCM option for the Secure Sockets dispatch register. This GUID is well known.
      /// </summary>
      public static readonly Guid SET_OPTIONS_AUTH_CONNECT_LAYER_V4 = new Guid("bc582280-1677-41e9-94ab-c2fcb15c2eeb");
      /// <summary>
      /// Callout for performing classification of outbound IPv6 connect requests using the OutTransportFlags SCM option for the Secure Sockets dispatch register. This GUID is well known.
      /// </summary>
      public static readonly Guid SET_OPTIONS_AUTH_CONNECT_LAYER_V6 = new Guid("98e5373c-b884-490f-b65f-2f6a4a575195");
      // The following Edge Traversal callout GUIDs are reserved by Edge Traversal.
      /// <summary>
      /// Callout for IPv6 ALE resource assignment when teredo is using the IPv6 stack and an IPv4 address. This GUID is well known.
      /// </summary>
      public static readonly Guid TEREDO_ALE_RESOURCE_ASSIGNMENT_V6 = new Guid("31b95392-066e-42a2-b7db-92f8acdd56f9");
      /// <summary>
      /// Callout for IPv6 ALE resource assignment when edge traversal is using the IPv6 stack and an IPv4 address. This GUID is well known.
      /// </summary>
      public readonly static Guid EDGE_TRAVERSAL_ALE_RESOURCE_ASSIGNMENT_V6 = FWPM_CALLOUT.TEREDO_ALE_RESOURCE_ASSIGNMENT_V6;
      /// <summary>
      /// Callout for IPv4 ALE resource assignment when edge traversal is using the IPv4 stack and an IPv4 address. This GUID is well known.
      /// </summary>
      public static readonly Guid EDGE_TRAVERSAL_ALE_RESOURCE_ASSIGNMENT_V4 = new Guid("079b1010-f1c5-4fcd-ae05-da41107abd0b");
      /// <summary>
      /// Callout for IPv6 ALE listen when edge traversal is enabled. This GUID is well known.
      /// </summary>
      public static readonly Guid TEREDO_ALE_LISTEN_V6 = new Guid("81a434e7-f60c-4378-bab8-c625a30f0197");
      /// <summary>
      /// Callout for IPv6 ALE listen when edge traversal is enabled. This GUID is well known.
      /// </summary>
      public readonly static Guid EDGE_TRAVERSAL_ALE_LISTEN_V6 = FWPM_CALLOUT.TEREDO_ALE_LISTEN_V6;
      /// <summary>
      /// Callout for IPv4 ALE listen when the edge traversal service restricted resource option is set. This GUID is well known.
      /// </summary>
      public static readonly Guid EDGE_TRAVERSAL_ALE_LISTEN_V4 = new Guid("33486ab5-6d5e-4e65-a00b-a7afed0ba9a1");
    }

    /// <summary>
    /// http://ipxr.co/fwpmt/10ad9216-ccde-456c-8b16-e9f04e60a90b
    /// </summary>
    public static class FWPM_PROVIDER_CONTEXT
    {
      /// <summary>
      /// Globally unique identifier of the client machine's credentials used at the ALE_AUTH_CONNECT_V[46] layer by the authentication IP filter.
      /// </summary>
      public static readonly Guid SECURE_SOCKET_AUTHIP = new Guid("b25ea800-0d02-46ed-92bd-7fa84bb73e9d");
      /// <summary>
      /// Globally unique identifier of the traffic protection filter driven by the Secure Sockets application programming interface (API). A FWPS_ALE_ENDPOINT_PROPERTIES0::providerContextKey that equals this GUID (FWPM_PROVIDER_CONTEXT_SECURE_SOCKET_IPSEC) indicates an endpoint that is IPsec protected through the Secure Sockets API.
      /// </summary>
      public static readonly Guid SECURE_SOCKET_IPSEC = new Guid("8c2d4144-f8e0-42c0-94ce-7ccfc63b2f9b");
    }

    /// <summary>
    /// Keying module GUIDs. They are meant for FWPM_ACTION0_union.filterType, which the summary on
    /// that field describes.
    /// </summary>
    public static class FWPM_KEYING
    {
      /// <summary>
      /// Constant value used internally by the Internet Key Exchange (IKE) service to send keying module data. This GUID is well known.
      /// </summary>
      public static readonly Guid MODULE_IKE = new Guid("a9bbf787-82a8-45bb-a400-5d7e5952c7a9");
      /// <summary>
      /// Constant value used internally by the IPsec Authenticated Internet Protocol (AuthIP) service to send keying module data. This GUID is well known.
      /// </summary>
      public static readonly Guid MODULE_AUTHIP = new Guid("11e3dae0-dd26-4590-857d-ab4b28d1a095");
      /// <summary>
      /// Constant value used internally by the IKEv2 keying module to send keying module data. This GUID is well known.
      /// </summary>
      public static readonly Guid MODULE_IKEV2 = new Guid("041792cc-8f07-419d-a394-716968cb1647");
    }
    #endregion Win32 GUIDs

    #region C++ "Like" Enums

    #pragma warning disable CS0169

    /// <summary>
    /// Provides constants that indicate the various actions that can be specified as filter actions.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/cc231416.aspx
    /// </summary>
    public enum FWP_ACTION : int // Note: Marshall as uint
    {
      /// <summary>
      /// Values are 0x1001 and 0x1002. The enum is declared as int, and FWPM_ACTION0.type is
      /// UInt32, so the value needs an explicit cast when it is assigned.
      /// </summary>
      BLOCK                   = FWP_ACTION_FLAG_TERMINATING | 0x0001, // Terminating filter that indicates to block the traffic.
      PERMIT                  = FWP_ACTION_FLAG_TERMINATING | 0x0002, // Terminating filter that indicates to permit the traffic.
      /// <summary>
      /// 0x5003 for the terminating callout and 0x6004 for the inspection callout. A callout action
      /// also needs FWPM_ACTION0_union.calloutKey to be set.
      /// </summary>
      CALLOUT_TERMINATING     = FWP_ACTION_FLAG_CALLOUT | FWP_ACTION_FLAG_TERMINATING | 0x0003, // Callout filter that is terminating.
      CALLOUT_INSPECTION      = FWP_ACTION_FLAG_CALLOUT | FWP_ACTION_FLAG_NON_TERMINATING | 0x0004, // Callout filter that is non-terminating.
      /// <summary>
      /// Non-terminating "filter" that indicates to invoke a callout that is terminating. This action type doesn't provide FWP_ACTION_FLAG_TERMINATING.
      /// </summary>
      CALLOUT_UNKNOWN         = FWP_ACTION_FLAG_CALLOUT | 0x0005, // Callout filter that can be terminating or non-terminating. The FWPM_FILTER0::action::calloutKey must indicate the specific callout to invoke.
      /// <summary>
      /// Non-terminating filter that indicates to continue searching.
      /// </summary>
      CONTINUE                = FWP_ACTION_FLAG_NON_TERMINATING | 0x0006, // Non-terminating filter that indicates to continue searching.
      /// <summary>
      /// Not used as a filter action and can't be used in FWP_ACTION_TYPE. Used on the FWPS_INCOMING_VALUE0::valueUint32 field at the AUTH_CONNECT layer to indicate that a filter in the hosting substack is attempting to terminate the search, but the WFP should continue processing because reauthorize is set. Therefore, the driver should perform the same actions as it does for a FWP_CONTINUE.
      /// </summary>
      NONE                    = 0x00000007, // No action.
      /// <summary>
      /// This value isn't used as a filter action and can't be used in FWP_ACTION_TYPE.
      /// Occasionally, the filter walk ends without matches finding an action and the WFP assumes drop. Under these conditions, the WFP sets the classifyOut->actionType (FWPS_CLASSIFY_OUT0::actionType) to FWP_ACTION_NONE_NO_MATCH when a classification function returns.
      /// </summary>
      NONE_NO_MATCH           = 0x00000008 // No match occurs during filter lookup and the default action is used. This doesn't mean that the type of return action is changed. When running under kernel debugging, this value causes a breakpoint to be issued.
    }

    /// <summary>
    /// Contains an array of 16 bytes (octets).
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/cc231418(v=vs.85).aspx
    /// </summary>
    public struct FWP_BYTE_ARRAY16
    {
      /// <summary>
      /// Array of 16 bytes (Octet).
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      public byte[] byteArray16;
    }

    /// <summary>
    /// Contains an array of 6 octets.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231419(v=vs.85).aspx
    /// </summary>
    public struct FWP_BYTE_ARRAY6
    {
      /// <summary>
      /// Array of 6 octets.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public byte[] byteArray6;
    }

    /// <summary>
    /// Contains an arbitrary data blob.
    /// https://learn.microsoft.com/en-us/windows/win32/api/fwptypes/ns-fwptypes-fwp_byte_blob
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWP_BYTE_BLOB
    {
      /// <summary>
      /// Specifies the length of the data.
      /// </summary>
      public uint size;
      /// <summary>
      /// Pointer to the data.
      /// </summary>
      [MarshalAs(UnmanagedType.LPStr)]
      public string data;
    }

    /// <summary>
    /// ConditionValue is used to specify the values that conditions are to be matched against.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231420(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWP_CONDITION_VALUE0
    {
      /// <summary>
      /// This tag selects which member of the union below is meaningful. It must agree with the
      /// member that was written. For example, UINT16 goes with uint16, and V4_ADDR_MASK goes with
      /// v4AddrMask.
      /// </summary>
      public FWP_DATA_TYPE type;
      public FWP_CONDITION_VALUE0_union value;
    }

    /// <summary>
    /// All members overlap at offset 0. The struct is as large as its widest member, which is a
    /// pointer. Writing one member overwrites the low bytes of all the others. The 64-bit integer,
    /// double, array, blob, SID, mask and range kinds are passed through pointers to unmanaged
    /// memory, and that memory must outlive the native call.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FWP_CONDITION_VALUE0_union
    {
      [FieldOffset(0)] public byte                 uint8; // FWP_UINT8
      [FieldOffset(0)] public UInt16               uint16; // FWP_UINT16
      [FieldOffset(0)] public UInt32               uint32; // FWP_UINT32
      /// <summary>
      /// Holds a pointer to an 8-byte value rather than the value itself, which is why the trailing
      /// note directs reading through Marshal.ReadInt64.
      /// </summary>
      [FieldOffset(0)] public IntPtr               uint64; // FWP_UINT64 => Use Marshal.ReadInt64 to read.
      [FieldOffset(0)] public byte                 int8; // FWP_INT8
      [FieldOffset(0)] public Int16                int16; // FWP_INT16
      [FieldOffset(0)] public Int32                int32; // FWP_INT32
      [FieldOffset(0)] public IntPtr               int64; // FWP_INT64 => Use Marshal.ReadInt64 to read.
      [FieldOffset(0)] public Single               float32; // FWP_FLOAT
      [FieldOffset(0)] public IntPtr               double64; // FWP_DOUBLE
      [FieldOffset(0)] public IntPtr               byteArray16; // FWP_BYTE_ARRAY16_TYPE
      [FieldOffset(0)] public IntPtr               byteBlob; // FWP_BYTE_BLOB_TYPE
      [FieldOffset(0)] public IntPtr               sid; // FWP_SID
      [FieldOffset(0)] public IntPtr               sd; // FWP_SECURITY_DESCRIPTOR_TYPE
      [FieldOffset(0)] public IntPtr               tokenInformation; // FWP_TOKEN_INFORMATION_TYPE
      [FieldOffset(0)] public IntPtr               tokenAccessInformation; // FWP_TOKEN_ACCESS_INFORMATION_TYPE
      [FieldOffset(0)] public IntPtr               unicodeString; // FWP_UNICODE_STRING_TYPE
      [FieldOffset(0)] public IntPtr               byteArray6; // FWP_BYTE_ARRAY6_TYPE
      /// <summary>
      /// Points to an FWP_V4_ADDR_AND_MASK. The type tag must be FWP_DATA_TYPE.V4_ADDR_MASK
      /// (0x100).
      /// </summary>
      [FieldOffset(0)] public IntPtr               v4AddrMask; // FWP_V4_ADDR_MASK
      [FieldOffset(0)] public IntPtr               v6AddrMask; // FWP_V6_ADDR_MASK
      /// <summary>
      /// Points to an FWP_RANGE0 holding two FWP_VALUE0 bounds. Use it with FWP_MATCH_TYPE.RANGE
      /// and the tag RANGE_TYPE (0x102).
      /// </summary>
      [FieldOffset(0)] public IntPtr               rangeValue; // FWP_RANGE_TYPE
    }

    /// <summary>
    /// The FWP_UINT16 and FWP_UINT32 data type "can be used to store a port number."
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231420(v=vs.85).aspx
    /// Documentation from http://ipxr.co/fwptypes/e5a42cf3-926c-4de2-a3f4-2fb61559cd42
    /// </summary>
    private enum IPPORT : int
    {
      /// <summary>Echo</summary>
      ECHO       =     7, // udp/tcp
      /// <summary>Discard; alias=sink null</summary>
      DISCARD    =     9, // udp/tcp
      /// <summary>Active users</summary>
      SYSTAT     =    11, // udp/tcp
      /// <summary>Daytime (RFC 867)</summary>
      DAYTIME    =    13, // udp/tcp
      /// <summary>Network status program</summary>
      NETSTAT    =    15, // udp/tcp
      /// <summary>File Transfer [Control, Default Data]</summary>
      FTP        =    21, // tcp
      /// <summary>SSH Remote Login Protocol</summary>
      SSH        =    22, // tcp
      /// <summary>Telnet</summary>
      TELNET     =    23, // tcp
      /// <summary>Simple Mail Transfer</summary>
      SMTP       =    25, // tcp
      /// <summary>Time</summary>
      TIMESERVER =    37, // udp/tcp
      /// <summary>Host Name Server</summary>
      NAMESERVER =    42, // udp/tcp
      /// <summary>Who Is</summary>
      WHOIS      =    43, // tcp
      /// <summary>Message Transfer Protocol</summary>
      MTP        =    57, // tcp
    }

    /// <summary>
    /// The FWP_UINT8 and FWP_UINT32 data types can be used to store the IP protocol value. This can take one of the values listed in the Internet Protocol Numbers specification.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231420(v=vs.85).aspx
    /// </summary>
    private enum IPPROTO : int
    {
      /// <summary>
      /// These are the IANA protocol numbers. The engine compares them against the IP_PROTOCOL
      /// condition, for example 6 for TCP and 17 for UDP, stored as UINT8.
      /// </summary>
      IP   =   0, // Dummy for IP
      ICMP =   1, // Control message protocol
      IGMP =   2, // Group management protocol
      GGP  =   3, // Gateway^2 (deprecated)
      TCP  =   6, // TCP
      PUP  =  12, // PUP
      UDP  =  17, // UDP
      IDP  =  22, // XNS IDP
      ND   =  77, // UNOFFICIAL net disk proto
      RAW  = 255, // Raw IP packet
      /// <summary>
      /// MAX is 256, one above RAW (255), so it does not fit in a UINT8 condition value.
      /// </summary>
      MAX  = 256  // Maximum
    }

    /// <summary>
    /// The RPC auth type.
    /// Source: ipxr.co/sdk-constants/84fa8f0b-9229-4f96-9ac0-b4539b13175a
    /// </summary>
    public enum RPC_C_AUTHN : uint
    {
      /// <summary>
      /// RPC_C_AUTHN_NONE (0)
      /// </summary>
      None = 0,
      /// <summary>
      /// RPC_C_AUTHN_DCE_PRIVATE (1)
      /// The DCE CELL name will be in this module's unmanaged address space.
      /// </summary>
      DCE_Private = 1,
      /// <summary>
      /// RPC_C_AUTHN_DCE_PUBLIC (2)
      /// The DCE CELL name will be in this module's unmanaged address space.
      /// </summary>
      DCE_Public = 2,
      /// <summary>
      /// RPC_C_AUTHN_DEC_PUBLIC (4)
      /// </summary>
      DEC_Public = 4,
      /// <summary>
      /// RPC_C_AUTHN_GSS_NEGOTIATE (9)
      /// </summary>
      GSS_Negotiate = 9,
      /// <summary>
      /// RPC_C_AUTHN_WINNT (10)
      /// </summary>
      WINNT = 10,
      /// <summary>
      /// RPC_C_AUTHN_GSS_SCHANNEL (14)
      /// </summary>
      GSS_SChannel = 14,
      /// <summary>
      /// RPC_C_AUTHN_GSS_KERBEROS (16)
      /// </summary>
      GSS_Kerberos = 16,
      /// <summary>
      /// RPC_C_AUTHN_DPA (17)
      /// </summary>
      DPA = 17,
      /// <summary>
      /// RPC_C_AUTHN_MSN (18)
      /// </summary>
      MSN = 18,
      /// <summary>
      /// RPC_C_AUTHN_DIGEST (21)
      /// </summary>
      Digest = 21,
      /// <summary>
      /// RPC_C_AUTHN_NEGO_EXTENDER (30)
      /// </summary>
      NEGO_Extender = 30,
      /// <summary>
      /// RPC_C_AUTHN_MQ (100)
      /// </summary>
      MQ = 100,
      /// <summary>
      /// RPC_C_AUTHN_DEFAULT (0xFFFFFFFF)
      /// </summary>
      Default = UInt32.MaxValue
    }

    /// <summary>
    /// Identity used for authentication with the filter engine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SEC_WINNT_AUTH_IDENTITY_W
    {
      /// <summary>
      /// The User, Domain and Password fields are pointers to unmanaged wide strings supplied by
      /// the caller, each followed by its length. This struct is private and is not referenced by
      /// the FwpmEngineOpen0 signature, which takes the identity as a raw IntPtr.
      /// </summary>
      public IntPtr User;
      public UInt32 UserLength;
      public IntPtr Domain;
      public UInt32 DomainLength;
      public IntPtr Password;
      public UInt32 PasswordLength;
      public UInt32 Flags;
    }

    /// <summary>
    /// See https://msdn.microsoft.com/en-gb/library/windows/desktop/aa379571(v=vs.85).aspx
    /// </summary>
    private struct SID
    {
      /// <summary>
      /// Only one SubAuthority element is marshalled (SizeConst = 1). A SID with more
      /// sub-authorities does not fit in this layout.
      /// </summary>
      public Byte Revision;
      public Byte SubAuthorityCount;
      public SID_IDENTIFIER_AUTHORITY IdentifierAuthority;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U4)]
      public UInt32[] SubAuthority;
    }

    /// <summary>
    /// See https://msdn.microsoft.com/en-gb/library/windows/desktop/aa379595(v=vs.85).aspx
    /// </summary>
    private struct SID_AND_ATTRIBUTES
    {
      /// <summary>
      /// Points to a native SID. The Attributes flags apply to that SID.
      /// </summary>
      public IntPtr Sid;
      public UInt32 Attributes;
    }

    /// <summary>
    /// See https://msdn.microsoft.com/en-gb/library/windows/desktop/aa379597(v=vs.85).aspx
    /// </summary>
    private struct SID_IDENTIFIER_AUTHORITY
    {
      /// <summary>
      /// The identifier authority is exactly 6 bytes, marshalled inline.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.I1)]
      public byte[] Value;
    }

    /// <summary>
    /// Token information holding the SIDs and restricted SIDs.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/cc231421(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWP_TOKEN_INFORMATION
    {
      /// <summary>
      /// Each count gives the number of SID_AND_ATTRIBUTES entries at the pointer that follows it.
      /// A count of zero goes with an empty array.
      /// </summary>
      public UInt32 sidCount;
      public IntPtr sids;
      public UInt32 restrictedSidCount;
      public IntPtr restrictedSids;
    }

    /// <summary>
    /// Otherwise known as FWP_DATA_TYPE, range 0 to 5000.
    /// The data type of the data that is stored within the FWP_VALUE0 and FWP_CONDITION_VALUE0 structures. Any value above FWP_DATA_TYPE_MAX listed in this section is the start of vendor extended data fields.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231422(v=vs.85).aspx
    /// </summary>
    public enum FWP_DATA_TYPE :int
    {
      /// <summary>
      /// The numeric values are fixed by the native API. Gaps such as 18 through 0xfe are unused.
      /// Compound types start at 0x100, above SINGLE_DATA_TYPE_MAX (0xff).
      /// </summary>
      Empty = 0, // Specifies an empty value.
      UINT8 = 1, // Specifies a UINT8 value.
      UINT16 = 2, // Specifies a UINT16 value.
      UINT32 = 3, // Specifies a UINT32 value.
      UINT64 = 4, // Specifies a UINT64 value.
      INT8 = 5, // Specifies an INT8 value.
      INT16 = 6, // Specifies an INT16 value.
      INT32 = 7, // Specifies an INT32 value.
      INT64 = 8, // Specifies an INT64 value.
      FLOAT = 9, // Specifies a float value.
      DOUBLE = 10, // Specifies a double value.
      BYTE_ARRAY16_TYPE = 11, // Specifies a FWP_BYTE_ARRAY16 value.
      BYTE_BLOB_TYPE = 12, // Specifies a FWP_BYTE_BLOB value.
      SID = 13, // Specifies a SID value.
      SECURITY_DESCRIPTOR_TYPE = 14, // Specifies a security descriptor value.
      TOKEN_INFORMATION_TYPE = 15, // Specifies a FWP_TOKEN_INFORMATION value.
      TOKEN_ACCESS_INFORMATION_TYPE = 16, // Specifies a FWP_TOKEN_ACCESS_INFORMATION value.
      UNICODE_STRING_TYPE = 17, // Specifies a Unicode string value.
      /// <summary>
      /// Marks the boundary only and is not a valid value type. Values above it, 0x100 through
      /// 0x102, are the compound address-mask and range types.
      /// </summary>
      SINGLE_DATA_TYPE_MAX = 0xff, // Specifies the end of the single data type range.
      V4_ADDR_MASK = 0x100, // Specifies a FWP_V4_ADDR_MASK value.
      V6_ADDR_MASK = 0x101, // Specifies a FWP_V6_ADDR_MASK value.
      RANGE_TYPE = 0x102, // Specifies a FWP_RANGE0 value.
      DATA_TYPE_MAX = 0x103 // Specifies the end of the FWP_DATA_TYPE range. The starting value is zero.
    }

    /// <summary>
    /// https://learn.microsoft.com/en-us/windows/win32/api/fwptypes/ns-fwptypes-fwp_range0
    /// </summary>
    public struct FWP_RANGE0
    {
      /// <summary>
      /// Both bounds should carry the same data type. A low bound greater than the high bound is
      /// reported as FWP_E.InvalidRange.
      /// </summary>
      public FWP_VALUE0 valueLow;
      public FWP_VALUE0  valueHigh;
    }

    /// <summary>
    /// This is used to specify the matching criterion.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231423(v=vs.85).aspx
    /// </summary>
    public enum FWP_MATCH_TYPE : int
    {
      /// <summary>Test if the field is equal to the value.</summary>
      EQUAL                 = 0,
      /// <summary>Test if the field is greater than the value.</summary>
      GREATER               = EQUAL + 1,
      /// <summary>Test if the field is less than the value.</summary>
      LESS                  = GREATER + 1,
      /// <summary>Test if the field is greater than or equal to the value.</summary>
      GREATER_OR_EQUAL      = LESS + 1,
      /// <summary>Test if the field is less than or equal to the value.</summary>
      LESS_OR_EQUAL         = GREATER_OR_EQUAL + 1,
      /// <summary>Test if the field is within the range specified by the value. If the value is of the FWP_RANGE_TYPE data type then range specified by the FWP_RANGE0 structure is used. If value is of other data types then matchType is treated as FWP_MATCH_LESS_OR_EQUAL in its first check and FWP_MATCH_GREATER_OR_EQUAL in its second check.</summary>
      RANGE                 = LESS_OR_EQUAL + 1,
      /// <summary>Test if the value and the field have all flags set in common. This match type is only valid if the data type of value is FWP_UINT8, FWP_UINT16, or FWP_UINT32.</summary>
      FLAGS_ALL_SET         = RANGE + 1,
      /// <summary>Test if the value and the field have at least one flag set in common. This match type is only valid if the data type of value is FWP_UINT8, FWP_UINT16, or FWP_UINT32.</summary>
      FLAGS_ANY_SET         = FLAGS_ALL_SET + 1,
      /// <summary>Test if the value and the field have no flags set in common. This match type is only valid if the data type of value is FWP_UINT8, FWP_UINT16, or FWP_UINT32.</summary>
      FLAGS_NONE_SET        = FLAGS_ANY_SET + 1,
      /// <summary>Test if the field is equal to the value. Case is ignored.</summary>
      EQUAL_CASE_INSENSITIVE= FLAGS_NONE_SET + 1,
      /// <summary>NOT EQUAL. Test if the value is not equal to the field.</summary>
      NOT_EQUAL             = EQUAL_CASE_INSENSITIVE + 1,
      /// <summary>The total number of comparison operators supported by the WFP.</summary>
      TYPE_MAX              = NOT_EQUAL + 1
    }

    /// <summary>
    /// The IPv4 address and mask. If the mask is set to 255.255.255.255 then the address must match exactly.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/cc231424(v=vs.85).aspx
    /// </summary>
    public struct FWP_V4_ADDR_AND_MASK
    {
      public UInt32 addr;
      public UInt32 mask;
    }

    /// <summary>
    /// The IPv6 address and prefix length.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231425(v=vs.85).aspx
    /// </summary>
    public struct FWP_V6_ADDR_AND_MASK
    {
      /// <summary>
      /// Sixteen bytes of IPv6 address are marshalled inline, followed by the prefix length (0 to
      /// 128).
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
      public byte[] addr;
      /// <summary>
      /// The prefix length counts leading bits. For example, 64 matches a standard /64 subnet.
      /// </summary>
      public Byte prefixLength;
    }

    /// <summary>
    /// FWP_VALUE0 is used to specify the constant values for conditions and effective weight. The structure includes a union of all the supported data types.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/cc231426(v=vs.85).aspx
    /// https://learn.microsoft.com/en-us/windows/win32/api/fwptypes/ns-fwptypes-fwp_value0
    /// </summary>
    public struct FWP_VALUE0
    {
      /// <summary>
      /// The data type of value in the <see cref="value"/> union. Must be set to one of the FWP_DATATYPE.
      /// </summary>
      public FWP_DATA_TYPE type;
      /// <summary>
      /// Data stored depending on the type.
      /// </summary>
      public FWP_VALUE0_union value;
    }

    /// <summary>
    /// Has the same overlapping layout as FWP_CONDITION_VALUE0_union, but lists fewer members. The
    /// type tag in FWP_VALUE0 decides which member the engine reads.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FWP_VALUE0_union
    {
      /// <summary>
      /// Value of type uint8.
      /// </summary>
      [FieldOffset(0)] public byte uint8;
      /// <summary>
      /// Value of type uint16.
      /// </summary>
      [FieldOffset(0)] public UInt16 uint16;
      /// <summary>
      /// Value of type uint32.
      /// </summary>
      [FieldOffset(0)] public UInt32 uint32;
      /// <summary>
      /// Value of type uint64. Use Marshal.ReadINT64 to read.
      /// </summary>
      [FieldOffset(0)] public IntPtr uint64;
      /// <summary>
      /// Value of type int8.
      /// </summary>
      [FieldOffset(0)] public byte int8;
      /// <summary>
      /// Value of type int16.
      /// </summary>
      [FieldOffset(0)] public Int16 int16;
      /// <summary>
      /// Value of type int32.
      /// </summary>
      [FieldOffset(0)] public Int32 int32;
      /// <summary>
      /// Value of type int64. Use Marshal.ReadINT64 to read.
      /// </summary>
      [FieldOffset(0)] public IntPtr int64;
      /// <summary>
      /// Value of type float32.
      /// </summary>
      [FieldOffset(0)] public Single float32; // FWP_FLOAT
      /// <summary>
      /// Pointer to a value of type float64.
      /// </summary>
      [FieldOffset(0)] public IntPtr double64;
      /// <summary>
      /// Value of type byteArray16.
      /// </summary>
      [FieldOffset(0)] public IntPtr byteArray16;
      /// <summary>
      /// Value of type byteBlob.
      /// </summary>
      [FieldOffset(0)] public IntPtr byteBlob;
      /// <summary>
      /// Value of type sid.
      /// </summary>
      [FieldOffset(0)] public IntPtr sid;
      /// <summary>
      /// Value of type SecurityDescriptor.
      /// </summary>
      [FieldOffset(0)] public IntPtr sd;
      /// <summary>
      /// Value of type tokenInformation.
      /// </summary>
      [FieldOffset(0)] public IntPtr tokenInformation;
      /// <summary>
      /// Value of type tokenAccessInformation.
      /// </summary>
      [FieldOffset(0)] public IntPtr tokenAccessInformation;
      /// <summary>
      /// Value of type unicodeString.
      /// </summary>
      [FieldOffset(0)] public IntPtr unicodeString;
    }

    /// <summary>
    /// Error message codes returned by the Windows Filtering Platform.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/aa364026(v=vs.85).aspx
    /// </summary>
    public enum FWP_E : uint
    {
      /// <summary>
      /// The operation has succeeded.<para/>
      /// The function has returned an expected value, indicating success.
      /// </summary>
      Success = 0x00000000,
      /// <summary>
      /// A callout with the specified key can not be retrieved.<para/>
      /// The WFP callout is not found.
      /// Remove the instance of the callout in order to revert to the default callout. No service restart is required.
      /// </summary>
      CalloutNotFound = 0x80320001, // 0x80320000 + 0x0001
      /// <summary>
      /// A match could not be found for the condition key.
      /// </summary>
      ConditionNotFound = 0x80320002,
      /// <summary>
      /// A filter with the specified key was not found.
      /// </summary>
      FilterNotFound = 0x80320003,
      /// <summary>
      /// A layer with the specified key could not be found.
      /// </summary>
      LayerNotFound = 0x80320004,
      /// <summary>
      /// A provider with the specified key wasn't found.
      /// </summary>
      ProviderNotFound = 0x80320005,
      /// <summary>
      /// A provider context with the specified key wasn't found.
      /// </summary>
      ProviderContextNotFound = 0x80320006,
      /// <summary>
      /// The specified sublayer was not found.
      /// </summary>
      SublayerNotFound = 0x80320007,
      /// <summary>
      /// Either FWPM_FILTER0::providerKey is set to an invalid provider key, FWPM_CALLOUT0::providerKey is set to an invalid provider key, a provider context is being associated with an incorrect provider, or FWPM_SUBLAYER0::providerKey is set to an invalid provider key.
      /// </summary>
      NotFound = 0x80320008,
      /// <summary>
      /// The object has already been added.
      /// </summary>
      AlreadyExists = 0x80320009,
      /// <summary>
      /// The object must not be in use by WFP components for the call to be successful.
      /// </summary>
      InUse = 0x8032000a,
      /// <summary>
      /// The call to FwpmEngineOpen has failed because the session is not specified of type FWPM_SESSION0_FLAGS_DYNAMIC, but the filter engine is already open.
      /// </summary>
      DynamicSessionInProgress = 0x8032000b,
      /// <summary>
      /// An attempt to enumerate objects was performed with a wrong session handle specified.
      /// </summary>
      WrongSession = 0x8032000c,
      /// <summary>
      /// A function to abort or commit a read/write transaction was called without any read/write transaction being in progress.
      /// </summary>
      NoTxnInProgress = 0x8032000d,
      /// <summary>
      /// A function to read or modify objects was called, but a read/write transaction isn't in progress.
      /// The in-progress transaction resources are insufficient to complete the operation. This can occur when many changes are introduced using a transaction.
      /// </summary>
      TnxInProgress = 0x8032000e,
      /// <summary>
      /// An attempt to abort or commit a transaction that has already been aborted or committed.
      /// </summary>
      TxnAborted = 0x8032000f,
      /// <summary>
      /// The caller session has already been aborted by another thread.
      /// </summary>
      SessionAborted = 0x80320010,
      /// <summary>
      /// A caller initiated a transaction when one is already in progress.
      /// </summary>
      IncompatibleTxn = 0x80320011,
      /// <summary>
      /// FwpmTransactionCommit0 couldn't acquire locks before the time-out period elapsed.
      /// </summary>
      Timeout = 0x80320012,
      /// <summary>
      /// An attempt to get or set network events failed because network events are disabled.
      /// </summary>
      NetEventsDisabled = 0x80320013,
      /// <summary>
      /// The specified operation isn't supported by the specified layer.
      /// </summary>
      IncompatibleLayer = 0x80320014,
      /// <summary>
      /// Either the FWPS_CALLOUT0_FLAGS_TRANSPORT_ONLY flag or the FWPS_CALLOUT0_FLAGS_DEVICE_ONLY flag are supported by this callout.
      /// </summary>
      KMClientsOnly = 0x80320015,
      /// <summary>
      /// The callout does not support the requested lifetime.
      /// </summary>
      LifetimeMismatch = 0x80320016,
      /// <summary>
      /// The operation is not allowed on objects that have key values less than 16.
      /// </summary>
      BuiltInObject = 0x80320017,
      /// <summary>
      /// Adding more callouts between providers or sublayers than the Windows Filtering Platform (WFP) supports.
      /// </summary>
      TooManyCallouts = 0x80320018,
      /// <summary>
      /// A callout failed to notify any interested users about the matching flow.
      /// </summary>
      NotificationDropped = 0x80320019,
      /// <summary>
      /// The specified traffic is missing or does not match the specified traffic in the filter condition or the filter condition contains a traffic mismatch.
      /// </summary>
      TrafficMismatch = 0x8032001a,
      /// <summary>
      /// The state of the IPsec security association does not support the requested action.
      /// </summary>
      IncompatibleSAState = 0x8032001b,
      /// <summary>
      /// A null pointer was received.
      /// </summary>
      NullPointer = 0x8032001c,
      /// <summary>
      /// FWPM_FILTER0::providerKey is not set to null.
      /// </summary>
      InvalidEnumerator = 0x8032001d,
      /// <summary>
      /// FWPM_FILTER0::filterCondition::conditionValue::flags is set to zero.
      /// </summary>
      InvalidFlags = 0x8032001e,
      /// <summary>
      /// FWPM_FILTER_CONDITION0::conditionValue::ipv4Mask is set to NULL.
      /// </summary>
      InvalidNetMask = 0x8032001f,
      /// <summary>
      /// A range with invalid end points was specified.
      /// An invalid filter interval was specified for the creation of a filter.
      /// </summary>
      InvalidRange = 0x80320020,
      /// <summary>
      /// Not in use.
      /// </summary>
      InvalidInterval = 0x80320021,
      /// <summary>
      /// An array count of zero is specified.
      /// </summary>
      ZeroLengthArray = 0x80320022,
      /// <summary>
      /// FWPM_FILTER0::displayData::name is set to null.
      /// </summary>
      NullDisplayName = 0x80320023,
      /// <summary>
      /// The specified action is not valid for the specified layer or sublayer.
      /// </summary>
      InvalidActionType = 0x80320024,
      /// <summary>
      /// An incorrect integer weight is given for a weighted item. For example, if FWPM_FILTER0_::weight::uint8 = 15, then the call will fail because the data type is wrong and 15 isn't in the range 0 and 16.
      /// </summary>
      InvalidWeight = 0x80320025,
      /// <summary>
      /// A match is specified with an incorrect match type.
      /// FWPM_FILTER_CONDITION0::conditionValue::matchType or FWPM_FILTER0::filterCondition::conditionValue::matchType is set to an invalid match type.
      /// </summary>
      MatchTypeMismatch = 0x80320026,
      /// <summary>
      /// An invalid condition data type was encountered.
      /// When completing an OID_TCP_OFFLOAD_PARAMETERS request, a user-mode service passed an FWPM_FILTER0::filterCondition conditionValue that contains data of one of two types that are incompatible because they must be identical.
      /// </summary>
      TypeMismatch = 0x80320027,
      /// <summary>
      /// A numerical value is too large.
      /// </summary>
      OutOfBounds = 0x80320028,
      /// <summary>
      /// Not in use.
      /// </summary>
      Reserved = 0x80320029,
      /// <summary>
      /// A filter with duplicate condition parameters is defined. For example, a filter with condition FWPM_CONDITION_IP_LOCAL_ADDRESS is specified twice with different values.
      /// </summary>
      DuplicateCondition = 0x8032002A,
      /// <summary>
      /// A duplicate key is specified and an edit of an existing key is attempted. For example, when using the FwpmFilterAdd0 function, a key must not be specified unless a display string is defined. If a key is specified along with the display string, the Windows Filtering Platform (WFP) assumes that editing an existing filter is requested and will cause this error to return.
      /// </summary>
      DuplicateKeyMod = 0x8032002B,
      /// <summary>
      /// An action type not supported by the filter layer is specified. The action type is specified in the FWPM_ACTION0 structure.
      /// </summary>
      ActionIncompatibleWithLayer = 0x8032002C,
      /// <summary>
      /// The filter's sublayer must be changed.
      /// </summary>
      ActionIncompatibleWithSublayer = 0x8032002D,
      /// <summary>
      /// A raw context value is used incorrectly.
      /// An implied context filter is specified at a layer that doesn't support the implied context filter.
      /// Only one legacy context can be handled per filter.
      /// You are specifying implied context filters at once or legacy and implied context filters in one filter.
      /// </summary>
      ContextIncompatibleWithLayer = 0x8032002E,
      /// <summary>
      /// A callout was specified as a terminating callout at a layer where only inspection callouts are allowed.
      /// WFP doesn't support specifying a callout with FWP_ACTION_FLAG_CALLOUT that isn't associated with an implied context filter.
      /// The filter specifies a provider context at a sublayer where provider contexts aren't supported.
      /// </summary>
      ContextIncompatibleWithCallout = 0x8032002F,
      /// <summary>
      /// The authentication method is incompatible with another authentication method for the corresponding traffic.
      /// </summary>
      IncompatibleAuthMethod = 0x80320030,
      /// <summary>
      /// The Diffie-Hellman algorithm group is incompatible with another Diffie-Hellman algorithm for the corresponding traffic.
      /// </summary>
      IncompatibleDHGroup = 0x80320031,
      /// <summary>
      /// The requested operation is not supported.
      /// </summary>
      EMNotSupported = 0x80320032,
      /// <summary>
      /// WFP doesn't allow the filter to be added since its conditions prevent it from ever matching.
      /// </summary>
      NeverMatch = 0x80320033,
      /// <summary>
      /// A pointer to a provider context identifier or key is specified that doesn't match the WFP provider with which this provider context is associated.
      /// The provider contexts aren't the same and should both reference the same provider.
      /// </summary>
      ProviderContextMismatch = 0x80320034,
      /// <summary>
      /// A parameter supplied to the function is invalid.
      /// </summary>
      InvalidParameter = 0x80320035,
      /// <summary>
      /// An attempt was made to create more sublayers than are allowed on the system.
      /// </summary>
      TooManySublayers = 0x80320036,
      /// <summary>
      /// A notification couldn't be delivered because a callout didn't notify any interested users about the matching flow.
      /// </summary>
      CalloutNotificationFailed = 0x80320037,
      /// <summary>
      /// The authentication transform specification is invalid.
      /// </summary>
      InvalidAuthTransform = 0x80320038,
      /// <summary>
      /// The cipher transform specification is invalid.
      /// </summary>
      InvalidCipherTransform = 0x80320039
    }
    #endregion C++ "Like" Enums

    #region C++ "Like" Structs

    /// <summary>
    /// (ACCEPT/CONTINUE/BLOCK/CALLOUT_TERMINATING/CALLOUT_INSPECTION/CALLOUT_UNKNOWN)
    /// This is used to map to the well-known actions defined in the implementation.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231430(v=vs.85).aspx
    /// Added calloutKey option.
    /// https://learn.microsoft.com/en-us/windows/win32/api/fwpmtypes/ns-fwpmtypes-fwpm_action0
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWPM_ACTION0
    {
      /// <summary>
      /// Holds an FWP_ACTION value cast to UInt32, for example (uint)FWP_ACTION.BLOCK = 0x1001.
      /// </summary>
      public UInt32 type;
      public FWPM_ACTION0_union value;
    }

    /// <summary>
    /// Both GUIDs share offset 0, so the union is 16 bytes. Which member is read depends on the
    /// action type.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FWPM_ACTION0_union
    {
      /// <summary>
      /// IKE and AuthIP IPsec keying module filter context.
      /// A GUID that specifies the type of filter.
      /// Must be set to one of FWPM_KEYING_MODULE. filterType must be set to FWPM_PROVIDER_CONTEXT_TYPE_IPSEC_KEYING_MODULE.
      /// </summary>
      [FieldOffset(0)] public Guid filterType;
      /// <summary>
      /// Identifies the callout to invoke. Must be specified when using the FWP_ACTION_CALLOUT_UNKNOWN type.
      /// </summary>
      [FieldOffset(0)] public Guid calloutKey;
    }

    /// <summary>
    /// Both strings are marshalled as null-terminated UTF-16 pointers. A null name on a filter is
    /// reported as FWP_E.NullDisplayName.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWPM_DISPLAY_DATA0
    {
      [MarshalAs(UnmanagedType.LPWStr)]
      public String name;
      [MarshalAs(UnmanagedType.LPWStr)]
      public String description;
    }

    /// <summary>
    /// Contains values that are used to filter conditions at a particular layer.
    /// https://msdn.microsoft.com/en-gb/library/windows/desktop/cc231431(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWPM_FILTER0
    {
        /// <summary>
        /// The field order and types mirror the native FWPM_FILTER0 layout exactly. Reordering
        /// them, or changing a field's width, shifts every later offset the engine reads.
        /// </summary>
        public Guid filterKey;
        public FWPM_DISPLAY_DATA0 displayData;
        public UInt32 flags;
        /// <summary>
        /// A pointer to a provider GUID, or IntPtr.Zero when no provider is used. A non-zero
        /// pointer must stay valid during FwpmFilterAdd0.
        /// </summary>
        public IntPtr providerKey; // Guid*
        public FWP_BYTE_BLOB providerData;
        public Guid layerKey;
        public Guid subLayerKey;
        /// <summary>
        /// The weight decides the filter's order within its sublayer. Its type must be one the
        /// engine accepts for weights, otherwise it returns FWP_E.InvalidWeight.
        /// </summary>
        public FWP_VALUE0 weight;
        /// <summary>
        /// The number of FWPM_FILTER_CONDITION0 entries at filterCondition. Use zero with
        /// IntPtr.Zero to match all traffic at the layer.
        /// </summary>
        public UInt32 numFilterConditions;
        /// <summary>
        /// Points to numFilterConditions contiguous FWPM_FILTER_CONDITION0 structs, marshalled into
        /// unmanaged memory that the caller allocates and frees after the call.
        /// </summary>
        public IntPtr filterCondition; // FWPM_FILTER_CONDITION0*
        public FWPM_ACTION0 action;
        /// <summary>
        /// The union below is 16 bytes. Whether the engine reads it as rawContext or
        /// providerContextKey depends on the action and flags.
        /// </summary>
        public FWPM_FILTER0_union context;
        public IntPtr reserved; // Guid*
        /// <summary>
        /// The engine's runtime id for the filter. The id argument of FwpmFilterAdd0 returns the
        /// value assigned at add time.
        /// </summary>
        public UInt64 filterId;
        public FWP_VALUE0 effectiveWeight;
    }

    /// <summary>
    /// Both members start at offset 0, so the 8-byte rawContext overlaps the first half of
    /// providerContextKey.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FWPM_FILTER0_union
    {
      [FieldOffset(0)] public UInt64 rawContext;
      [FieldOffset(0)] public Guid providerContextKey;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FWPM_FILTER_CONDITION0
    {
      /// <summary>
      /// One of the FWPM_CONDITION GUIDs. The value type in conditionValue must be a type that this
      /// field accepts.
      /// </summary>
      public Guid fieldKey;
      /// <summary>
      /// The numeric order 0 to 11 follows the native enum. The flag match types accept only UINT8,
      /// UINT16 or UINT32 values.
      /// </summary>
      public FWP_MATCH_TYPE matchType;
      public FWP_CONDITION_VALUE0 conditionValue;
    }

    /// <summary>
    /// https://docs.rs/windows/latest/windows/Win32/NetworkManagement/WindowsFilteringPlatform/struct.FWPM_SESSION0.html
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWPM_SESSION0
    {
        /// <summary>
        /// Mirrors the native session struct. It is not referenced by FwpmEngineOpen0, which takes
        /// the session as an IntPtr, so it has to be marshalled to unmanaged memory before it is
        /// passed.
        /// </summary>
        public Guid sessionKey;
        public FWPM_DISPLAY_DATA0 displayData;
        public UInt32 flags;
        public UInt32 txnWaitTimeoutInMSec;
        public UInt32 processId;
        public IntPtr sid;
        [MarshalAs(UnmanagedType.LPWStr)] 
        public String username;
        /// <summary>
        /// Native BOOL, marshalled as a 32-bit integer where any non-zero value means true.
        /// </summary>
        public Int32 kernelMode;
    }

    /// <summary>
    /// https://docs.rs/windows/latest/windows/Win32/NetworkManagement/WindowsFilteringPlatform/struct.FWPM_SUBLAYER0.html
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FWPM_SUBLAYER0
    {
        /// <summary>
        /// The GUID that FwpmSubLayerDeleteByKey0 later uses to remove this sublayer. It must not
        /// collide with the FWPM_SUBLAYER keys.
        /// </summary>
        public Guid subLayerKey;
        public FWPM_DISPLAY_DATA0 displayData;
        /// <summary>
        /// A 32-bit flags field, as in the native layout.
        /// </summary>
        public UInt32 flags;
        /// <summary>
        /// A pointer to a provider GUID, or IntPtr.Zero when the sublayer has no provider.
        /// </summary>
        public IntPtr providerKey; // Guid*
        public FWP_BYTE_BLOB providerData;
        /// <summary>
        /// A 16-bit value, 0 to 65535, that orders sublayers within a layer, with higher weights
        /// evaluated first.
        /// </summary>
        public UInt16 weight;
    }

    #endregion C++ "Like" Structs
  }
}
