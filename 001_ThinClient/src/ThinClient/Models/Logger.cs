/*
 * A lazy, process-wide singleton that routes log messages by whether WindowsHardwareAPI reports
 * itself configured. Before that, each message is appended, with a local timestamp, to a startup
 * log file in a temp-folder subdirectory, under a lock. Afterwards, messages are prefixed and
 * passed to the native LogWithLevel function looked up by name; nothing is written if the lookup
 * returns a zero address. The first use of Instance deletes the previous startup log.
 */
using daltedor.common.dotnetex.exceptions;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ThinClient.Models
{
  public sealed class Logger
  {
    private readonly static Lazy<Logger> lazy = new Lazy<Logger>(() => new Logger());
    public static Logger Instance { get { return lazy.Value; } }
    public static readonly string StartupLogFolder = Path.Combine(Path.GetTempPath(), "Rensarex");
    public static readonly string StartupLogPath = Path.Combine(StartupLogFolder, "StampsStartup.log");
    private readonly object _startupLogLock = new object();

    /// <summary>
    /// Delegate types that native function pointers are wrapped in. They use the Cdecl convention
    /// to match the native exports.
    /// </summary>
    private class NativeMethods
    {
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void Log(string msg);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void LogException(exception_t ex);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      public delegate void LogWithLevel(string msg, long level);
    }

    /// <summary>
    /// Deleting the old file makes the startup log cover only the current run. The folder is
    /// created only when no file was found, because an existing file implies the folder already
    /// exists.
    /// </summary>
    private Logger()
    {
      if (File.Exists(StartupLogPath))
      {
        File.Delete(StartupLogPath);
      }
      else if (!Directory.Exists(StartupLogFolder))
      {
        Directory.CreateDirectory(StartupLogFolder);
      }
    }

    public void Log(string msg)
    {
      Log(msg, SeverityLevel.LOG_CLIENT_INFO);
    }

    public void Log(Exception ex)
    {
      Log(ex.ToString(), SeverityLevel.LOG_SERVER_ERROR);
    }

    public void Log(Exception ex, string preface)
    {
      Log($"{preface}{ex.ToString()}", SeverityLevel.LOG_SERVER_ERROR);
    }


    /// <summary>
    /// <para>Logs the message <paramref name="msg"/> locally or on the server at the specified level.</para>
    /// <para>If the Hardware DLLs are not yet configured, logge the message to a temporary file.</para>
    /// </summary>
    /// <param name="msg">The message to log.</param>
    public void Log(string msg, SeverityLevel level)
    {
      // If the Hardware DLLs are not yet configured, logge the message to a temporary file.
      if (!WindowsHardwareAPI.IsConfigured)
      {
        // Serializes appends from different threads, such as the memory-mapped-file check thread,
        // so two writers never open the file at once.
        lock (_startupLogLock)
        {
          using (var writer = new StreamWriter(StartupLogPath, true))
          {
            writer.WriteLine($"{DateTime.Now}: {msg}");
          }
        }

        return;
      }

      // Load and invoke the native loggin function directly
      var methodAddress = WindowsHardwareAPI.GetNativeMethodAddress("LogWithLevel");
      if (methodAddress != IntPtr.Zero)
      {
        var logWithLevel = (NativeMethods.LogWithLevel)Marshal.GetDelegateForFunctionPointer(methodAddress, typeof(NativeMethods.LogWithLevel));
        var message = $"Rensarex: {msg}";
        // The enum level is cast to int and then widened to the delegate's long parameter.
        logWithLevel(message, (int)level);
      }
    }

    public void LogDebug(string msg)
    {
      Log(msg, SeverityLevel.LOG_CLIENT_DEBUG);
    }

    public void LogError(string msg)
    {
      Log(msg, SeverityLevel.LOG_CLIENT_ERROR);
    }

    /// <summary>
    /// Forwards a native exception record to the native LogException export. Unlike Log, it has no
    /// file fallback, so nothing is recorded when the export address is zero.
    /// </summary>
    public void LogException(exception_t ex)
    {
      var methodAddress = WindowsHardwareAPI.GetNativeMethodAddress("LogException");
      if (methodAddress != IntPtr.Zero)
      {
        var logException = (NativeMethods.LogException)Marshal.GetDelegateForFunctionPointer(methodAddress, typeof(NativeMethods.LogException));
        logException(ex);
      }
    }
  }
}
