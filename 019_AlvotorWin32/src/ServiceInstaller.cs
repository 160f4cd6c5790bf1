using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Alvotor.Win32
{
    /// <summary>
    /// When a Windows service starts (SERVICE_*_START).
    /// </summary>
    public enum ServiceBootFlag
    {
        BootStart = 0,
        SystemStart = 1,
        AutoStart = 2,
        DemandStart = 3,
        Disabled = 4
    }

    /// <summary>
    /// The part of a service's configuration this library changes.
    /// </summary>
    public class ServiceConfig
    {
        public ServiceBootFlag BootFlag { get; set; }
    }

    /// <summary>
    /// Reads and changes an installed service's configuration through the service control manager.
    /// </summary>
    public static class ServiceInstaller
    {
        private const uint SC_MANAGER_CONNECT = 0x0001;
        private const uint SERVICE_QUERY_CONFIG = 0x0001;
        private const uint SERVICE_CHANGE_CONFIG = 0x0002;
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool QueryServiceConfig(IntPtr service, IntPtr config, int bufSize, out int bytesNeeded);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl,
            string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName,
            string password, string displayName);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        private delegate T ServiceAction<T>(IntPtr service);

        private static T WithService<T>(string serviceName, uint access, ServiceAction<T> action)
        {
            IntPtr manager = OpenSCManager(null, null, SC_MANAGER_CONNECT);
            if (manager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                IntPtr service = OpenService(manager, serviceName, access);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    return action(service);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        public static ServiceConfig GetServiceConfiguration(string serviceName)
        {
            return WithService(serviceName, SERVICE_QUERY_CONFIG, delegate(IntPtr service)
            {
                int needed;
                QueryServiceConfig(service, IntPtr.Zero, 0, out needed);
                IntPtr buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    if (!QueryServiceConfig(service, buffer, needed, out needed))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    // QUERY_SERVICE_CONFIG: dwServiceType, dwStartType, ...
                    ServiceConfig config = new ServiceConfig();
                    config.BootFlag = (ServiceBootFlag)Marshal.ReadInt32(buffer, 4);
                    return config;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            });
        }

        public static void SetServiceConfiguration(string serviceName, ServiceConfig config)
        {
            if (config == null) throw new ArgumentNullException("config");
            WithService(serviceName, SERVICE_CHANGE_CONFIG, delegate(IntPtr service)
            {
                if (!ChangeServiceConfig(service, SERVICE_NO_CHANGE, (uint)config.BootFlag, SERVICE_NO_CHANGE,
                    null, null, IntPtr.Zero, null, null, null, null))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return true;
            });
        }
    }
}
