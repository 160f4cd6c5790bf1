using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.DisplaySettings
{
    /// <summary>
    /// How a lower resolution is shown on a fixed-resolution output (DEVMODE dmDisplayFixedOutput).
    /// </summary>
    public enum DisplayFixedOutput
    {
        Default = 0,
        Stretch = 1,
        Center = 2
    }

    /// <summary>
    /// Result of ChangeDisplaySettingsEx (DISP_CHANGE_*).
    /// </summary>
    public enum DisplaySettingResult
    {
        Success = 0,
        RESTART = 1,
        FAILED = -1,
        BADMODE = -2,
        NOTUPDATED = -3,
        BADFLAGS = -4,
        BADPARAM = -5,
        BADDUALVIEW = -6
    }

    public static class DisplaySettingResultHelper
    {
        public static string ErrorMessage(DisplaySettingResult result)
        {
            switch (result)
            {
                case DisplaySettingResult.Success: return "The settings change was successful.";
                case DisplaySettingResult.RESTART: return "The computer must be restarted for the graphics mode to work.";
                case DisplaySettingResult.FAILED: return "The display driver failed the specified graphics mode.";
                case DisplaySettingResult.BADMODE: return "The graphics mode is not supported.";
                case DisplaySettingResult.NOTUPDATED: return "Unable to write settings to the registry.";
                case DisplaySettingResult.BADFLAGS: return "An invalid set of flags was passed in.";
                case DisplaySettingResult.BADPARAM: return "An invalid parameter was passed in.";
                case DisplaySettingResult.BADDUALVIEW: return "The settings change was unsuccessful because the system is DualView capable.";
                default: return "Unknown error (" + (int)result + ").";
            }
        }
    }

    /// <summary>
    /// One display mode (the display part of DEVMODE).
    /// </summary>
    public class DeviceMode
    {
        internal DisplaySettings.DEVMODE Native;

        internal DeviceMode(DisplaySettings.DEVMODE native)
        {
            Native = native;
        }

        public int PelsWidth { get { return Native.dmPelsWidth; } }
        public int PelsHeight { get { return Native.dmPelsHeight; } }
        public int BitsPerPel { get { return Native.dmBitsPerPel; } }
        public int DisplayFrequency { get { return Native.dmDisplayFrequency; } }
        public DisplayFixedOutput DisplayFixedOutput { get { return (DisplayFixedOutput)Native.dmDisplayFixedOutput; } }

        public override bool Equals(object obj)
        {
            DeviceMode other = obj as DeviceMode;
            return other != null && other.PelsWidth == PelsWidth && other.PelsHeight == PelsHeight && other.BitsPerPel == BitsPerPel
                && other.DisplayFrequency == DisplayFrequency && other.DisplayFixedOutput == DisplayFixedOutput;
        }

        public override int GetHashCode()
        {
            return PelsWidth ^ (PelsHeight << 12) ^ (DisplayFrequency << 24) ^ BitsPerPel;
        }

        public override string ToString()
        {
            return PelsWidth + "x" + PelsHeight + " " + BitsPerPel + "bit " + DisplayFrequency + "Hz";
        }
    }

    /// <summary>
    /// Lists and changes the primary display's modes (EnumDisplaySettings, ChangeDisplaySettingsEx).
    /// </summary>
    public static class DisplaySettings
    {
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DM_BITSPERPEL = 0x40000;
        private const int DM_PELSWIDTH = 0x80000;
        private const int DM_PELSHEIGHT = 0x100000;
        private const int DM_DISPLAYFREQUENCY = 0x400000;
        private const int DM_DISPLAYFIXEDOUTPUT = 0x20000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettingsEx(string deviceName, ref DEVMODE devMode, IntPtr hwnd, int flags, IntPtr lParam);

        private static DEVMODE NewDevMode()
        {
            DEVMODE dm = new DEVMODE();
            dm.dmDeviceName = new string(new char[32]);
            dm.dmFormName = new string(new char[32]);
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            return dm;
        }

        public static List<DeviceMode> ListDisplayModes()
        {
            List<DeviceMode> modes = new List<DeviceMode>();
            DEVMODE dm = NewDevMode();
            for (int i = 0; EnumDisplaySettings(null, i, ref dm); i++)
            {
                modes.Add(new DeviceMode(dm));
                dm = NewDevMode();
            }
            return modes;
        }

        public static DeviceMode GetDisplayMode()
        {
            DEVMODE dm = NewDevMode();
            if (!EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm))
                return null;
            return new DeviceMode(dm);
        }

        /// <summary>
        /// Switches the primary display to the mode (flags: CDS_*, e.g. 0x40000009 =
        /// CDS_RESET | CDS_GLOBAL | CDS_UPDATEREGISTRY).
        /// </summary>
        public static DisplaySettingResult SetDisplayMode(DeviceMode mode, int flags)
        {
            if (mode == null) throw new ArgumentNullException("mode");
            DEVMODE dm = mode.Native;
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            dm.dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY | DM_DISPLAYFIXEDOUTPUT;
            return (DisplaySettingResult)ChangeDisplaySettingsEx(null, ref dm, IntPtr.Zero, flags, IntPtr.Zero);
        }
    }
}
