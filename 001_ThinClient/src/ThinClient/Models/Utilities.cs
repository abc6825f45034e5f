/*
 * Static helpers for saving and loading JSON files, downloading a file over HTTP, and launching a
 * file through the shell. The JSON helpers log failures and return false or default; the download
 * and launch helpers let exceptions reach the caller.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ThinClient.Models
{
  public static class Utilities
  {
    /// <summary>
    /// Creates the parent directory if it is missing, then replaces the whole file with indented
    /// JSON. Returns false after logging any failure.
    /// </summary>
    public static bool SaveToJsonFile<T>(T data, string filePath)
    {
      try
      {
        // Ensure the directory exists
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(filePath)) && !Directory.Exists(Path.GetDirectoryName(filePath)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        // Serialize the data to JSON
        var jsonData = JsonConvert.SerializeObject(data, Formatting.Indented);

        // Write the JSON to the file
        File.WriteAllText(filePath, jsonData);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"SaveToJsonFile(): exception: {ex}");
        return false;
      }
    }

    /// <summary>
    /// A missing file, unreadable content, or invalid JSON all yield default(T), which is null for
    /// classes. Failures are logged at the informational level through Log.
    /// </summary>
    public static T LoadFromJsonFile<T>(string filePath)
    {
      try
      {
        if (File.Exists(filePath))
        {
          // Read the JSON content from the file and deserialize it into an object
          var jsonContent = File.ReadAllText(filePath);
          return JsonConvert.DeserializeObject<T>(jsonContent);
        }
        else
        {
          return default(T);
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.Log($"LoadFromJsonFile(): exception: {ex}");
        return default(T);
      }
    }

    /// <summary>
    /// A non-success status throws HttpRequestException before the destination file is opened.
    /// FileMode.Create truncates any existing file.
    /// </summary>
    public static async Task DownloadFileAsync(string url, string destinationPath)
    {
      using (var client = new HttpClient())
      {
        var response = await client.GetAsync(url);
        response.EnsureSuccessStatusCode();

        using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          await response.Content.CopyToAsync(fileStream);
        }
      }
    }

    /// <summary>
    /// With UseShellExecute, the path is opened by its associated program, so it need not be an
    /// executable.
    /// </summary>
    public static void StartProcess(string filePath)
    {
      var startInfo = new ProcessStartInfo
      {
        FileName = filePath,
        UseShellExecute = true
      };

      Process.Start(startInfo);
    }
  }
}
