/*
 * Passes text such as URLs from a second process to the running instance through a named 4096-byte
 * memory-mapped file and a named auto-reset event. The receiving instance constructs this manager,
 * which creates or opens both objects and starts a background thread. That thread waits on the
 * event in 100 ms slices, reads a zero-terminated UTF-8 string from the map, and runs the callback
 * on the WPF dispatcher thread. A sender opens the existing map, writes the bytes plus a
 * terminator, and sets the event. Dispose stops the loop and releases both handles.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using System.Windows;

namespace ThinClient.Models
{
  public class MemoryMappedFileManager : IDisposable
  {
    /// <summary>
    /// Payloads are capped at 4095 bytes so that a zero terminator always fits in the 4096-byte
    /// map.
    /// </summary>
    private const int MaxUrlLength = 4096;
    private const int MemoryMappedFilePollingIntervalInMilliseconds = 100;
    private const int MemoryMappedFileErrorDelayInMilliseconds = 1000;

    private MemoryMappedFile _memoryMappedFile;
    private EventWaitHandle _eventWaitHandle;
    private Thread _checkThread;
    /// <summary>
    /// Read by the check thread on every loop pass and cleared by Dispose; clearing it is what ends
    /// the thread.
    /// </summary>
    private bool _isRunning = true;
    private readonly Action<string> _dataReceivedCallback;

    public MemoryMappedFileManager(Action<string> dataReceivedCallback)
    {
      _dataReceivedCallback = dataReceivedCallback ?? throw new ArgumentNullException(nameof(dataReceivedCallback));
      Initialize();
    }

    /// <exception cref="InvalidOperationException"></exception>
    public void SendData(string data)
    {
      try
      {
        Logger.Instance.LogDebug($"Sending data to another instance: {data}");
        using (var mmf = MemoryMappedFile.OpenExisting("ThinClientMemoryMappedUrlFile"))
        {
          using (var accessor = mmf.CreateViewAccessor())
          {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            // Example: a 5000-byte UTF-8 string writes only its first 4095 bytes, and the
            // terminator goes at offset 4095.
            accessor.WriteArray(0, dataBytes, 0, Math.Min(dataBytes.Length, MaxUrlLength - 1));
            // The terminator is required because ReadData stops at the first zero byte. Without
            // it, leftover bytes from an earlier, longer message would be read as part of this
            // one.
            accessor.Write(Math.Min(dataBytes.Length, MaxUrlLength - 1), (byte)0);

            using (var eventWaitHandle = EventWaitHandle.OpenExisting("ThinClientUrlAvailableEvent"))
            {
              // The event is auto-reset, so setting it releases one waiting check thread and the
              // event then resets by itself.
              eventWaitHandle.Set();
              Logger.Instance.LogDebug("Data sent to another instance successfully.");
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"Error sending data to another instance: {ex.Message}");
        // If no instance has created the map or the event, OpenExisting throws. That exception is
        // surfaced as an InvalidOperationException, with the original as the inner exception.
        throw new InvalidOperationException("Failed to send data.", ex);
      }
    }

    /// <summary>
    /// Join waits at most 1000 ms. The loop sees the cleared flag after its current 100 ms wait, or
    /// after its 1000 ms error sleep, and only then are the handles disposed.
    /// </summary>
    public void Dispose()
    {
      Logger.Instance.Log("Cleaning up memory-mapped file manager resources...");
      _isRunning = false;

      if (_checkThread != null && _checkThread.IsAlive)
      {
        try
        {
          _checkThread.Join(MemoryMappedFileErrorDelayInMilliseconds);
        }
        catch (Exception ex)
        {
          Logger.Instance.LogError($"Error joining check thread: {ex.Message}");
        }
      }

      if (_eventWaitHandle != null)
      {
        try
        {
          _eventWaitHandle.Dispose();
        }
        catch (Exception ex)
        {
          Logger.Instance.LogError($"Error disposing event wait handle: {ex.Message}");
        }
      }

      if (_memoryMappedFile != null)
      {
        try
        {
          _memoryMappedFile.Dispose();
        }
        catch (Exception ex)
        {
          Logger.Instance.LogError($"Error disposing memory-mapped file: {ex.Message}");
        }
      }

      Logger.Instance.Log("Memory-mapped file manager resources cleaned up.");
    }

    /// <exception cref="InvalidOperationException"></exception>
    public static void SendDataToExistingInstance(string data)
    {
      try
      {
        Logger.Instance.LogDebug($"Sending data to existing instance: {data}");
        using (var mmf = MemoryMappedFile.OpenExisting("ThinClientMemoryMappedUrlFile"))
        {
          using (var accessor = mmf.CreateViewAccessor())
          {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            accessor.WriteArray(0, dataBytes, 0, Math.Min(dataBytes.Length, MaxUrlLength - 1));
            accessor.Write(Math.Min(dataBytes.Length, MaxUrlLength - 1), (byte)0);

            using (var eventWaitHandle = EventWaitHandle.OpenExisting("ThinClientUrlAvailableEvent"))
            {
              eventWaitHandle.Set();
              Logger.Instance.LogDebug("Data sent to existing instance successfully.");
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"Error sending data to existing instance: {ex.Message}");
        throw new InvalidOperationException("Failed to send data to existing instance.", ex);
      }
    }

    /// <exception cref="InvalidOperationException"></exception>
    public void Initialize()
    {
      try
      {
        Logger.Instance.Log("Initializing memory-mapped file manager...");
        // CreateOrOpen lets the first instance create the map and later calls open the same named
        // map. The createdNew result of the event constructor is discarded.
        _memoryMappedFile = MemoryMappedFile.CreateOrOpen("ThinClientMemoryMappedUrlFile", MaxUrlLength, MemoryMappedFileAccess.ReadWrite);
        _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "ThinClientUrlAvailableEvent", out bool _);
        _checkThread = new Thread(CheckForNewData) { IsBackground = true, Name = "MemoryMappedFileCheckThread" };
        _checkThread.Start();
        Logger.Instance.Log("Memory-mapped file manager initialized successfully.");
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"Failed to initialize memory-mapped file manager: {ex.Message}");
        throw new InvalidOperationException("Failed to initialize memory-mapped file manager.", ex);
      }
    }

    /// <summary>
    /// A timed-out WaitOne returns false, so the loop rechecks _isRunning at least every 100 ms.
    /// Dispatcher.Invoke blocks this thread until the callback finishes on the UI thread.
    /// </summary>
    private void CheckForNewData()
    {
      Logger.Instance.Log("Memory-mapped file check thread started.");

      while (_isRunning)
      {
        try
        {
          if (_eventWaitHandle.WaitOne(MemoryMappedFilePollingIntervalInMilliseconds))
          {
            Logger.Instance.LogDebug("Memory-mapped file event signaled.");
            string data = ReadData();
            if (!string.IsNullOrEmpty(data))
            {
              Logger.Instance.LogDebug($"Received data from another instance: {data}");
              Application.Current.Dispatcher.Invoke(() =>
              {
                try
                {
                  _dataReceivedCallback(data);
                }
                catch (Exception ex)
                {
                  Logger.Instance.LogError($"Error in data received callback: {ex.Message}");
                }
              });
            }
            else
            {
              Logger.Instance.LogError("Received empty data from another instance.");
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Instance.LogError($"Error checking for new data: {ex.Message}");
          // The delay keeps a repeating failure, such as no Application.Current, from spinning the
          // loop.
          Thread.Sleep(MemoryMappedFileErrorDelayInMilliseconds);
        }
      }

      Logger.Instance.Log("Memory-mapped file check thread stopped.");
    }

    /// <summary>
    /// Copies the whole map and decodes bytes up to the first zero. For example, "abc" followed by
    /// zeros yields length 3. Without any zero, all 4096 bytes are decoded. A read error returns an
    /// empty string, which the caller logs as empty data.
    /// </summary>
    private string ReadData()
    {
      try
      {
        using (var accessor = _memoryMappedFile.CreateViewAccessor())
        {
          byte[] data = new byte[MaxUrlLength];
          accessor.ReadArray(0, data, 0, data.Length);

          int length = 0;
          while (length < data.Length && data[length] != 0)
          {
            length++;
          }

          return Encoding.UTF8.GetString(data, 0, length);
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"Error reading data from memory-mapped file: {ex.Message}");
        return string.Empty;
      }
    }
  }
}
