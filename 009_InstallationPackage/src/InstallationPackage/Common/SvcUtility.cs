/*
 * Windows service helpers built on ServiceController, plus a native QueryServiceConfig call to
 * read a service's binary path, which ServiceController does not expose. Each method opens its own
 * controller by service name and disposes it on return. RestartService hands its work to the
 * thread pool and returns before the service has stopped or started again.
 */
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace InstallationPackage.Common
{
    public static class SvcUtility
    {
        /// <summary>
        /// Called twice in GetServiceExePath: first with no buffer to learn the required size, then
        /// with a buffer of that size.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfig", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool QueryServiceConfig(
            IntPtr hService,
            IntPtr lpServiceConfig,
            int cbBufSize,
            out int pcbBytesNeeded);

        /// <summary>
        /// Field order and types follow the native QUERY_SERVICE_CONFIG layout, so PtrToStructure
        /// can read it. The string fields are pointers into the same buffer the structure was read
        /// from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct QUERY_SERVICE_CONFIG
        {
            [MarshalAs(UnmanagedType.I4)]
            public int dwServiceType;
            [MarshalAs(UnmanagedType.I4)]
            public int dwStartType;
            [MarshalAs(UnmanagedType.U4)]
            public int dwErrorControl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpBinaryPathName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLoadOrderGroup;
            [MarshalAs(UnmanagedType.I4)]
            public int dwTagID;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDependencies;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpServiceStartName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDisplayName;
        }

        /// <summary>
        /// Returns the binary path with quote characters trimmed from both ends, or an empty string
        /// if either query fails. For a name with no installed service, ServiceHandle throws
        /// InvalidOperationException, which is not caught here.
        /// </summary>
        public static string GetServiceExePath(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc == null || sc.ServiceHandle == null)
                {
                    return string.Empty;
                }
                IntPtr hService = sc.ServiceHandle.DangerousGetHandle();

                IntPtr buffer = IntPtr.Zero;
                try
                {
                    int cbBufSize = 0;
                    // With a zero-size buffer the call fails and reports the needed size in
                    // cbBufSize. If it fails and still reports 0, the error is something else, so
                    // the method gives up.
                    if (!QueryServiceConfig(hService, IntPtr.Zero, 0, out cbBufSize) && cbBufSize == 0)
                    {
                        return string.Empty;
                    }

                    // The buffer has to hold both the structure and the strings it points to,
                    // which is why the reported size is used instead of the structure's size.
                    buffer = Marshal.AllocCoTaskMem(cbBufSize);

                    if (!QueryServiceConfig(sc.ServiceHandle.DangerousGetHandle(), buffer, cbBufSize, out cbBufSize))
                    {
                        return string.Empty;
                    }

                    // PtrToStructure copies the strings into managed memory here, so they stay
                    // valid after the finally block frees the buffer.
                    QUERY_SERVICE_CONFIG config = (QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(buffer, typeof(QUERY_SERVICE_CONFIG));
                    return config.lpBinaryPathName.Trim(new char[] { '"' });
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(buffer);
                    }
                }
            }
        }

        public static bool IsServiceRunning(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc == null)
                {
                    return false;
                }

                try
                {
                    // Reading Status for a service that does not exist throws
                    // InvalidOperationException, which is turned into false.
                    return sc.Status == ServiceControllerStatus.Running;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }

        public static void RestartService(string serviceName)
        {
            // Runs in the background, so callers cannot tell when the restart has finished or
            // whether it failed. WaitForStatus has no timeout and can block the pool thread
            // indefinitely. If Stop throws, for example when the service is already stopped, the
            // error is only traced and Start is not attempted.
            ThreadPool.QueueUserWorkItem(delegate
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    try
                    {
                        if (sc == null)
                        {
                            return;
                        }

                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);

                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex);
                    }
                }
            });
        }

        public static string GetDisplayName(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc == null)
                {
                    return string.Empty;
                }

                try
                {
                    // An unknown service name makes DisplayName throw InvalidOperationException,
                    // which gives an empty string.
                    return sc.DisplayName;
                }
                catch (InvalidOperationException)
                {
                    return string.Empty;
                }
            }
        }
    }
}
