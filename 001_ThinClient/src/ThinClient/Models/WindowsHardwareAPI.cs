/*
 * Loads a native hardware wrapper DLL from the application's base directory once, through a lazily
 * built singleton, and calls its exports for printer info, print jobs, scale zeroing and weight.
 * The module handle sits in a static field that the static export lookup and the instance methods
 * share. Each call looks up an export by name, wraps its address in a matching Cdecl delegate and
 * invokes it. Configure also hands the native side a scale callback from ScaleCallbackHandler. The
 * other calls depend on Instance having been read first, since only the constructor loads the
 * library.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace ThinClient.Models
{
    public sealed class WindowsHardwareAPI
    {
        /// <summary>
        /// Stays IntPtr.Zero until the constructor loads the library; static so the static lookup
        /// can use it.
        /// </summary>
        static IntPtr _dllLibPtr;

        #region INTEROP

        /// <summary>
        /// Configure uses this outer GetProcAddress, which, unlike the NativeMethods one, is not
        /// declared with SetLastError.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibraryEx(string dllFilePath, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        internal static extern IntPtr GetProcAddress(IntPtr dllPointer, string functionName);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        internal static extern int GetLastError();

        private class NativeMethods
        {
            [DllImport("kernel32", SetLastError = true)]
            public static extern IntPtr LoadLibraryEx(string dllFilePath, IntPtr hFile, uint dwFlags);

            [DllImport("kernel32", CharSet = CharSet.Ansi)]
            internal static extern int GetLastError();

            [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
            internal static extern IntPtr GetProcAddress(IntPtr dllPointer, string functionName);

            /// <summary>
            /// Each delegate name matches its export, so nameof on the delegate type gives the
            /// export name to look up.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void Configure(string installPath, string folder, ScaleCallbackHandler.ScaleCallbackDelegate callbackDelegate);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate IntPtr GetPrinterInfo();

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int GetTenthsOfOunces();

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void SubmitPrintJob(string printJob);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool ZeroTheScale();
        }

        #endregion

        /// <summary>
        /// Lazy built from a factory runs it at most once across threads, and if the constructor
        /// throws, every later read of Instance rethrows that same exception.
        /// </summary>
        private static readonly Lazy<WindowsHardwareAPI> lazy =
            new Lazy<WindowsHardwareAPI>(
                () =>
                {
                    return new WindowsHardwareAPI();
                });

        public static WindowsHardwareAPI Instance => lazy.Value;

        #region LifeCycle

        private WindowsHardwareAPI()
        {
            // Always true during the single construction through Lazy, because the value is not
            // yet marked as created.
            if (!lazy.IsValueCreated)
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsHardwareAPIWrapper.dll");

                if (File.Exists(path))
                {
                    // Flag 0x8 (LOAD_WITH_ALTERED_SEARCH_PATH) makes Windows look for the DLL's
                    // own dependencies starting in its folder.
                    _dllLibPtr = NativeMethods.LoadLibraryEx(path, IntPtr.Zero, 0x8);

                    if (_dllLibPtr == IntPtr.Zero)
                    {
                        // GetLastWin32Error is meaningful here because NativeMethods.LoadLibraryEx
                        // sets SetLastError.
                        Win32Exception win32Exception = new Win32Exception(Marshal.GetLastWin32Error());
                        throw new Exception("Could not load WindowsHardwareAPIWrapper.dll: " + win32Exception.Message);
                    }
                }
                else
                {
                    throw new ApplicationException("Could not find hardware library at " + path);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns IntPtr.Zero without throwing when no library is loaded, but throws with the
        /// Win32 message when the library is loaded and the export is absent.
        /// </summary>
        public static IntPtr GetNativeMethodAddress(string functionName)
        {
            var address = IntPtr.Zero;
            if (_dllLibPtr != IntPtr.Zero)
            {
                address = NativeMethods.GetProcAddress(_dllLibPtr, functionName);
                if (address == IntPtr.Zero)
                {
                    Win32Exception win32Exception = new Win32Exception(Marshal.GetLastWin32Error());
                    throw new Exception("Could not load WindowsHardwareAPIWrapper.dll." + functionName + "(): " + win32Exception.Message);
                }
            }
            return address;
        }

        /// <summary>
        /// Set once Configure finds and calls the native export; nothing resets it.
        /// </summary>
        public static bool IsConfigured { get; private set; } = false;

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable and is not
        /// collected while the native side may still call it.
        /// </summary>
        ScaleCallbackHandler.ScaleCallbackDelegate _scaleCallbackDelegate;

        public void Configure(string installPath, string logFolder)
        {
            // A missing export makes Configure skip setup silently instead of throwing, leaving
            // IsConfigured false.
            var address = GetProcAddress(_dllLibPtr, "Configure");

            if (address != IntPtr.Zero)
            {
                _scaleCallbackDelegate = ScaleCallbackHandler.Instance.Initialize();

                var configure = (NativeMethods.Configure)Marshal.GetDelegateForFunctionPointer(address, typeof(NativeMethods.Configure));

                configure(installPath, logFolder, _scaleCallbackDelegate);
                IsConfigured = true;
            }
        }

        public string GetPrinterInfo()
        {
            // Every call looks up the export again and builds a new delegate; nothing is cached.
            var getPrinterInfo = (NativeMethods.GetPrinterInfo)Marshal.GetDelegateForFunctionPointer(
                GetNativeMethodAddress(nameof(NativeMethods.GetPrinterInfo)),
                typeof(NativeMethods.GetPrinterInfo));

            var pointer = getPrinterInfo();
            // The ANSI text is copied into a managed string before the native buffer is freed,
            // which requires the native side to have allocated it with CoTaskMemAlloc.
            var printerInfoString = Marshal.PtrToStringAnsi(pointer);
            Marshal.FreeCoTaskMem(pointer);
            return printerInfoString;
        }

        public bool ZeroScale()
        {
            var zeroTheScale = (NativeMethods.ZeroTheScale)Marshal.GetDelegateForFunctionPointer(
                GetNativeMethodAddress(nameof(NativeMethods.ZeroTheScale)),
                typeof(NativeMethods.ZeroTheScale));

            return zeroTheScale();
        }

        /// <summary>
        /// The string is passed as an ANSI pointer, the default for these delegates, valid only
        /// during the call.
        /// </summary>
        public void SubmitPrintJob(string printJob)
        {
            var submitPrintJob = (NativeMethods.SubmitPrintJob)Marshal.GetDelegateForFunctionPointer(
                GetNativeMethodAddress(nameof(NativeMethods.SubmitPrintJob)),
                typeof(NativeMethods.SubmitPrintJob));

            submitPrintJob(printJob);
        }

        /// <summary>
        /// Returns the export's integer unchanged, with no unit conversion here.
        /// </summary>
        public int GetWeight()
        {
            var getTenthsOfOunces = (NativeMethods.GetTenthsOfOunces)Marshal.GetDelegateForFunctionPointer(
                GetNativeMethodAddress(nameof(NativeMethods.GetTenthsOfOunces)),
                typeof(NativeMethods.GetTenthsOfOunces));

            return getTenthsOfOunces();
        }
    }
}
