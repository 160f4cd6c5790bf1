using System;
using System.Runtime.InteropServices;

namespace Alvotor.IRControl
{
	/// <summary>
	/// Windows raw input (WM_INPUT) for the remote listeners: registers a window for HID usage
	/// pages and reads one HID report with the vendor and product id of the device that sent it.
	/// </summary>
	internal static class RawInput
	{
		#region Types

		[StructLayout(LayoutKind.Sequential)]
		private struct RAWINPUTDEVICE
		{
			public ushort usUsagePage;
			public ushort usUsage;
			public uint dwFlags;
			public IntPtr hwndTarget;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RAWINPUTHEADER
		{
			public uint dwType;
			public uint dwSize;
			public IntPtr hDevice;
			public IntPtr wParam;
		}

		/// <summary>
		/// RID_DEVICE_INFO with its HID member; the union is as large as the keyboard member, so two
		/// padding words make up the size Windows checks in cbSize.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RID_DEVICE_INFO_HID
		{
			public uint cbSize;
			public uint dwType;
			public uint dwVendorId;
			public uint dwProductId;
			public uint dwVersionNumber;
			public ushort usUsagePage;
			public ushort usUsage;
			public uint padding1;
			public uint padding2;
		}

		#endregion

		#region Native

		public const int WM_INPUT = 0x00FF;
		public const uint RIDEV_PAGEONLY = 0x00000020;
		public const uint RIDEV_INPUTSINK = 0x00000100;
		private const uint RID_INPUT = 0x10000003;
		private const uint RIDI_DEVICEINFO = 0x2000000b;
		private const uint RIM_TYPEHID = 2;

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint numDevices, uint size);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern uint GetRawInputData(IntPtr hRawInput, uint command, IntPtr data, ref uint size, uint sizeHeader);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern uint GetRawInputDeviceInfo(IntPtr hDevice, uint command, ref RID_DEVICE_INFO_HID data, ref uint size);

		#endregion

		/// <summary>
		/// Registers the window for each (usage page, usage) pair given, with the same flags.
		/// </summary>
		public static void Register(IntPtr window, uint flags, params ushort[] pagesAndUsages)
		{
			RAWINPUTDEVICE[] devices = new RAWINPUTDEVICE[pagesAndUsages.Length / 2];
			for (int i = 0; i < devices.Length; i++)
			{
				devices[i].usUsagePage = pagesAndUsages[2 * i];
				devices[i].usUsage = pagesAndUsages[2 * i + 1];
				devices[i].dwFlags = flags;
				devices[i].hwndTarget = window;
			}
			if (!RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE))))
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// The first HID report of a WM_INPUT message, or null when the input is not from a HID.
		/// </summary>
		public static byte[] Read(IntPtr lParam, out int vid, out int pid, out ushort usagePage)
		{
			vid = 0;
			pid = 0;
			usagePage = 0;

			uint headerSize = (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER));
			uint size = 0;
			GetRawInputData(lParam, RID_INPUT, IntPtr.Zero, ref size, headerSize);
			if (size == 0)
				return null;

			IntPtr buffer = Marshal.AllocHGlobal((int)size);
			try
			{
				if (GetRawInputData(lParam, RID_INPUT, buffer, ref size, headerSize) != size)
					return null;

				RAWINPUTHEADER header = (RAWINPUTHEADER)Marshal.PtrToStructure(buffer, typeof(RAWINPUTHEADER));
				if (header.dwType != RIM_TYPEHID)
					return null;

				// RAWHID: dwSizeHid, dwCount, then dwCount reports of dwSizeHid bytes.
				int sizeHid = Marshal.ReadInt32(buffer, (int)headerSize);
				int count = Marshal.ReadInt32(buffer, (int)headerSize + 4);
				if (sizeHid <= 0 || count <= 0)
					return null;
				byte[] report = new byte[sizeHid];
				Marshal.Copy(new IntPtr(buffer.ToInt64() + headerSize + 8), report, 0, sizeHid);

				RID_DEVICE_INFO_HID info = new RID_DEVICE_INFO_HID();
				uint infoSize = (uint)Marshal.SizeOf(typeof(RID_DEVICE_INFO_HID));
				info.cbSize = infoSize;
				GetRawInputDeviceInfo(header.hDevice, RIDI_DEVICEINFO, ref info, ref infoSize);
				vid = (int)info.dwVendorId;
				pid = (int)info.dwProductId;
				usagePage = info.usUsagePage;
				return report;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
