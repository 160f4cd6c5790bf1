/*
 * Locates the Daemon Tools Lite executable under the 32-bit Program Files folder and controls it
 * by running it with command-line switches, reading each command's result from the process exit
 * code. Each static method checks the executable, runs one command through Execute, and turns an
 * exception into false, -1 or '\0'. An instance finds the executable once when it is created, then
 * mounts and unmounts images on device 0 after checking the device count, and maps the reported
 * letter to a root directory.
 */
using System;
using System.Diagnostics;
using Alvotor.Utilities.Extensions;

using System.IO;
using Microsoft.Win32;

namespace EvneRex
{
	public class DaemonToolsDevice
	{
		/// <summary>
		/// Returns null rather than throwing when the Program Files x86 folder, the Daemon Tools
		/// Lite subfolder or DTLite.exe is missing.
		/// </summary>
		public static FileInfo DaemonToolsExecutable()
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));

			if (!(directoryInfo.Exists))
			{
				return null;
			}

			directoryInfo = directoryInfo.GetDirectoryInfo("Daemon Tools Lite");

			if (!(directoryInfo.Exists))
			{
				return null;
			}

			FileInfo fileInfo = directoryInfo.GetFileInfo("DTLite.exe");

			if (!(fileInfo.Exists))
			{
				return null;
			}

			return fileInfo;
		}

		private static int Execute(FileInfo exe, string args)
		{
			Process proc = new Process()
			{
				StartInfo =
				{
					FileName = exe.FullName,
					Arguments = args
				}
			};

			proc.Start();
			// Waits at most 30 seconds; if the process is still running after that, reading
			// ExitCode throws, and the catch block in the public caller turns that into its
			// failure value.
			proc.WaitForExit(30000);
			return proc.ExitCode;
		}

		public static bool Mount(FileInfo exe, int deviceId, string path)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}
			if (String.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}
			// A double quote in the path would end the quoted argument built below, so such paths
			// return false and the program is not run.
			if (path.IndexOf('"') >= 0)
			{
				return false;
			}

			try
			{
				// Example: device 0 and C:\img.iso give the arguments -mount 0,"C:\img.iso"; only
				// exit code 0 counts as success.
				return (0 == Execute(exe, String.Format("-mount {0},\"{1}\"", deviceId, path)));
			}
			catch
			{
				return false;
			}
		}

		public static bool Unmount(FileInfo exe, int deviceId)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				return (0 == Execute(exe, String.Format("-unmount {0}", deviceId)));
			}
			catch
			{
				return false;
			}
		}

		public static bool ShowMDM(FileInfo exe)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				return (0 == Execute(exe, "-show_mdm"));
			}
			catch
			{
				return false;
			}
		}

		public static int Add(FileInfo exe)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				// Returns the exit code unchanged, or -1 when starting or waiting throws.
				return Execute(exe, "-add");
			}
			catch
			{
				return -1;
			}
		}

		public static int Remove(FileInfo exe)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				return Execute(exe, "-remove");
			}
			catch
			{
				return -1;
			}
		}

		public static bool UnmountAll(FileInfo exe)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				return (0 == Execute(exe, "-unmount_all"));
			}
			catch
			{
				return false;
			}
		}
		public static Char GetDriveLetter(FileInfo exe, int deviceId)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				int result = Execute(exe, String.Format("-get_letter {0}", deviceId));

				// The exit code is read as a zero-based letter index, so 3 becomes 'D'; any value
				// outside 0..25 gives '\0'.
				return ((result >= 0) && (result < 26) ? (char)('A' + result) : '\0');
			}
			catch
			{
				return '\0';
			}
		}

		public static int GetDeviceCount(FileInfo exe)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}

			try
			{
				return Execute(exe, "-get_count");
			}
			catch
			{
				return -1;
			}
		}

		public static bool SetDeviceCount(FileInfo exe, int count)
		{
			if (exe == null)
			{
				throw new ArgumentNullException("exe");
			}
			if (!(exe.Exists))
			{
				throw new ArgumentException("Executable not found");
			}
			// Clamps the count to 0..26, so 30 is sent as 26 and -5 as 0.
			if (count < 0)
			{
				count = 0;
			}
			if (count > 26)
			{
				count = 26;
			}

			try
			{
				return (0 == Execute(exe, String.Format("-set_count {0}", count)));
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The field initializer runs before the constructor body, so the lookup happens once per
		/// instance and the constructor only checks its result.
		/// </summary>
		private FileInfo exe = DaemonToolsExecutable();

		public DaemonToolsDevice()
		{
			if (exe == null)
			{
				throw new ArgumentNullException("Unable to find Daemon Tools");
			}
		}

		public DirectoryInfo Mount(FileInfo file)
		{
			// A count of 0, or -1 from a failed query, returns null so that device 0 is never used
			// when it does not exist.
			if (GetDeviceCount(exe) <= 0)
			{
				return null;
			}

			if (Mount(exe, 0, file.FullName))
			{
				// Builds a root such as E:\ from the letter that device 0 reports after the mount.
				return new DirectoryInfo(GetDriveLetter(exe, 0) + @":\");
			}

			return null;
		}

		public void Unmount()
		{
			// Uses the same device-count guard as Mount; the result of the unmount is ignored.
			if (GetDeviceCount(exe) <= 0)
			{
				return;
			}

			Unmount(exe, 0);
		}
	}
}
