/*
 * Holds a fixed table of known IR receiver hardware, each entry tied to one MCERemoteID and
 * carrying a USB vendor id (VID), a product id (PID) and a display name. The static constructor
 * builds the whole table once, before the type is first used. Get looks an entry up by its ID, and
 * Find scans the table for a VID/PID pair. The constructor is protected and the properties are
 * read-only, so entries cannot change after the table is built.
 */
using System.Collections.Generic;

namespace Alvotor.IRControl.MCERemote
{
	public class MCERemoteDevice
	{
		/// <summary>
		/// Keyed by ID and filled only in the static constructor, so Get and Find just read from
		/// it.
		/// </summary>
		private static Dictionary<MCERemoteID, MCERemoteDevice> _devices;
		
		private MCERemoteID _id;
		private int _vid;
		private int _pid;
		private string _description;
		
		/// <summary>
		/// Returns null for any ID with no entry. MCERemoteID.NONE is never added, so
		/// Get(MCERemoteID.NONE) returns null.
		/// </summary>
		public static MCERemoteDevice Get(MCERemoteID id)
		{
			// Checking first means an ID that is not in the table gives null rather than a
			// KeyNotFoundException.
			if (_devices.ContainsKey(id)) {
				return _devices[id];
			}
			
			return null;
		}
		
		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so each ID may be added only once. A duplicate
		/// would make type initialization fail and leave the whole class unusable.
		/// </summary>
		static MCERemoteDevice()
		{
			_devices = new Dictionary<MCERemoteID, MCERemoteDevice>();
			_devices.Add(MCERemoteID.Asus, new MCERemoteDevice(MCERemoteID.Asus, 0x0471, 0x206C, "Asus IR Receiver"));
			
			// Asus, Philips_SRM5100, Philips_BB and Philips_SF all use vendor 0x0471. Only the PID
			// tells them apart (0x206C, 0x060D, 0x0815, 0x0608).
			_devices.Add(MCERemoteID.Philips_SRM5100, new MCERemoteDevice(MCERemoteID.Philips_SRM5100, 0x0471, 0x060D, "Philips IR Receiver"));
			
			// VID_045E&PID_006D
			_devices.Add(MCERemoteID.Microsoft_SB, new MCERemoteDevice(MCERemoteID.Microsoft_SB, 0x045E, 0x006D, "Microsoft (v1) IR Receiver"));
			
			// VID_045E&PID_00A0
			_devices.Add(MCERemoteID.Microsoft_BB, new MCERemoteDevice(MCERemoteID.Microsoft_BB, 0x045E, 0x00A0, "Microsoft (v2) IR Receiver"));
			
			// VID_045E&PID_00da
			_devices.Add(MCERemoteID.Microsoft_SF, new MCERemoteDevice(MCERemoteID.Microsoft_SF, 0x045E, 0x00DA, "Microsoft (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Gateway_BB, new MCERemoteDevice(MCERemoteID.Gateway_BB, 0x107B, 0x3009, "Gateway (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.FIC_BB, new MCERemoteDevice(MCERemoteID.FIC_BB, 0x1509, 0x9242, "FIC (v2) IR Receiver"));
			
			// VID_03EE&PID_2501
			_devices.Add(MCERemoteID.Mitsumi_BB, new MCERemoteDevice(MCERemoteID.Mitsumi_BB, 0x03EE, 0x2501, "Mitsumi (v2) IR Receiver"));
			
			// VID_0471&PID_0815
			_devices.Add(MCERemoteID.Philips_BB, new MCERemoteDevice(MCERemoteID.Philips_BB, 0x0471, 0x0815, "Philips (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.SMK_BB, new MCERemoteDevice(MCERemoteID.SMK_BB, 0x0609, 0x031D, "SMK (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Hauppauge_BB, new MCERemoteDevice(MCERemoteID.Hauppauge_BB, 0x2040, 0x6310, "Hauppauge (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.eMuzed_BB, new MCERemoteDevice(MCERemoteID.eMuzed_BB, 0x1009, 0x000E, "eMuzed (v2) IR Receiver"));
			
			// VID_1019&PID_0F38
			_devices.Add(MCERemoteID.ECS_BB, new MCERemoteDevice(MCERemoteID.ECS_BB, 0x1019, 0x0F38, "ECS (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Adaptec_BB, new MCERemoteDevice(MCERemoteID.Adaptec_BB, 0x03F3, 0x0094, "Adaptec (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Wistron_BB, new MCERemoteDevice(MCERemoteID.Wistron_BB, 0x0FB8, 0x0002, "Wistron (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Samsung_BB, new MCERemoteDevice(MCERemoteID.Samsung_BB, 0x04E8, 0x7061, "Samsung (v2) IR Receiver"));
			
			// VID_1460&PID_9150
			_devices.Add(MCERemoteID.Tatung_BB, new MCERemoteDevice(MCERemoteID.Tatung_BB, 0x1460, 0x9150, "Tatung (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Mitsumi_SF, new MCERemoteDevice(MCERemoteID.Mitsumi_SF, 0x03EE, 0x2502, "Mitsumi (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.SMK_SF, new MCERemoteDevice(MCERemoteID.SMK_SF, 0x0609, 0x0322, "SMK (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Shuttle_BB, new MCERemoteDevice(MCERemoteID.Shuttle_BB, 0x1308, 0xC001, "Shuttle (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Ricavision_BB, new MCERemoteDevice(MCERemoteID.Ricavision_BB, 0x0768, 0x0023, "Ricavision (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Philips_SF, new MCERemoteDevice(MCERemoteID.Philips_SF, 0x0471, 0x0608, "Philips (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.LG_BB, new MCERemoteDevice(MCERemoteID.LG_BB, 0x043E, 0x9803, "LG (v2) IR Receiver"));
			
			// This has the same description as Ricavision_BB but a different VID, so a description
			// does not identify an entry.
			_devices.Add(MCERemoteID.Ricavision_BB2, new MCERemoteDevice(MCERemoteID.Ricavision_BB2, 0x179D, 0x0010, "Ricavision (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Ricavision_SF, new MCERemoteDevice(MCERemoteID.Ricavision_SF, 0x179D, 0x0020, "Ricavision (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Topseed_BB, new MCERemoteDevice(MCERemoteID.Topseed_BB, 0x1784, 0x0001, "Topseed (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Topseed_SF, new MCERemoteDevice(MCERemoteID.Topseed_SF, 0x1784, 0x0002, "Topseed (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Trojan_SF, new MCERemoteDevice(MCERemoteID.Trojan_SF, 0x17B8, 0x1100, "Trojan (RX) IR Receiver"));
			// Trojan_SF and Trojan_SF2 share a VID and description and differ only in PID (0x1100
			// vs 0x004C).
			_devices.Add(MCERemoteID.Trojan_SF2, new MCERemoteDevice(MCERemoteID.Trojan_SF2, 0x17B8, 0x004C, "Trojan (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Trojan_BB, new MCERemoteDevice(MCERemoteID.Trojan_BB, 0x17B8, 0x04B0, "Trojan (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Mitac_SF, new MCERemoteDevice(MCERemoteID.Mitac_SF, 0x15B1, 0x8090, "Mitac (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Formosa21_BB, new MCERemoteDevice(MCERemoteID.Formosa21_BB, 0x147A, 0xE015, "Formosa21 (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Formosa21_SF, new MCERemoteDevice(MCERemoteID.Formosa21_SF, 0x147A, 0xE016, "Formosa21 (RX) IR Receiver"));
			
			// Shuttle_BB2 has the same PID 0xC001 as Shuttle_BB but a different VID (0x051C vs
			// 0x1308), which is why Find has to match both values.
			_devices.Add(MCERemoteID.Shuttle_BB2, new MCERemoteDevice(MCERemoteID.Shuttle_BB2, 0x051C, 0xC001, "Shuttle (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Shuttle_SF, new MCERemoteDevice(MCERemoteID.Shuttle_SF, 0x051C, 0xC002, "Shuttle (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Gyration_BB, new MCERemoteDevice(MCERemoteID.Gyration_BB, 0x0C16, 0x0081, "Gyration (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Gyration_SF, new MCERemoteDevice(MCERemoteID.Gyration_SF, 0x0C16, 0x0080, "Gyration (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Dell_BB, new MCERemoteDevice(MCERemoteID.Dell_BB, 0x413C, 0x8123, "Dell (v2) IR Receiver"));
			
			_devices.Add(MCERemoteID.Dell_SF, new MCERemoteDevice(MCERemoteID.Dell_SF, 0x413C, 0x8124, "Dell (RX) IR Receiver"));
			
			_devices.Add(MCERemoteID.Ortek_VRC_1100, new MCERemoteDevice(MCERemoteID.Ortek_VRC_1100, 0x05A4, 0x9881, "Ortek (VRC-1100) IR Receiver"));
			
			_devices.Add(MCERemoteID.Fintek_F71612A, new MCERemoteDevice(MCERemoteID.Fintek_F71612A, 0x194C, 0x901E, "Fintek (F71612A) IR Receiver"));
			
		}
		
		/// <summary>
		/// Linear scan over all entries. No two entries share both VID and PID, so at most one can
		/// match and the order of the dictionary's values does not matter. For example,
		/// Find(0x045E, 0x00A0) returns the Microsoft_BB entry, and an unlisted pair returns null.
		/// </summary>
		public static MCERemoteDevice Find(int vid, int pid)
		{
			foreach (MCERemoteDevice d in _devices.Values) {
				if (d.VID == vid && d.PID == pid) {
					return d;
				}
			}
			
			return null;
		}
		
		public MCERemoteID ID {
			get { return _id; }
		}
		
		public int VID {
			get { return _vid; }
		}
		
		public int PID {
			get { return _pid; }
		}
		
		public string Description {
			get { return _description; }
		}
		
		/// <summary>
		/// Protected, so entries come only from the table above or from a derived class.
		/// </summary>
		protected MCERemoteDevice(MCERemoteID id, int vid, int pid, string description)
		{
			_id = id;
			_vid = vid;
			_pid = pid;
			_description = description;
		}
		
	}

}
