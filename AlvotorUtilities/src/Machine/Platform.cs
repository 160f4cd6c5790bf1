using System;
using System.IO;

namespace Alvotor.Utilities.Machine {
	/// <summary>
	/// Tells which operating system the program runs on.
	/// </summary>
	public class Platform {
		public enum OS {
			Unknown,
			Windows,
			Unix,
			MAC
		}

		public static OS GetOS() {
			switch (Environment.OSVersion.Platform) {
				case PlatformID.Win32NT:
				case PlatformID.Win32S:
				case PlatformID.Win32Windows:
				case PlatformID.WinCE:
				case PlatformID.Xbox:
					return OS.Windows;
				case PlatformID.MacOSX:
					return OS.MAC;
				case PlatformID.Unix:
					// Mono reports Unix on macOS as well.
					return Directory.Exists("/System/Library/CoreServices") ? OS.MAC : OS.Unix;
				default:
					return OS.Unknown;
			}
		}
	}
}
