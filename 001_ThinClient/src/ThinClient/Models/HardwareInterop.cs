/*
 * Dispatches requests that arrive as custom URIs to scale, printer, user-info and client-info
 * operations, and stores the text of each answer in JsonResult for the caller to read afterwards.
 * HandleCustomUriRequest takes the operation name from the URI host and reads commandId and
 * timeStamp from the query string; when commandId is present, the answer is stamped with
 * timeStamp. A print job can come from the printJob query parameter or from the POST body, or it
 * can be fetched over HTTP from the configured connect service by commandId. It is then sent to
 * WindowsHardwareAPI and reported as a PrintJobResponse or a PrintStatusPayload. The hardware
 * calls catch and log their exceptions and return an empty string or a failure status instead of
 * throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace ThinClient.Models
{
  public class HardwareInterop
  {
    /// <summary>
    /// Holds the base URL for the print-job fetch. It is read once, in the constructor.
    /// </summary>
    private string _daltedorConnectBaseUrl;

    public string DALTEDORConnectBaseUrl { get => _daltedorConnectBaseUrl; }

    /// <summary>
    /// Holds the answer to the most recent request. It starts as "{}", and each
    /// HandleCustomUriRequest call replaces it.
    /// </summary>
    public string JsonResult { get; private set; } = "{}";

    public HardwareInterop()
    {
      Logger.Instance.Log("HardwareInterop initializing...");
      // The fourth argument is a subkey, not a default value. When "urls"/"daltedor_connect" is
      // absent, GetString sets the field to null, and GetPrintJobForCommandID treats null the same
      // as an empty value.
      AppModel.Instance.Config.GetString(out _daltedorConnectBaseUrl, "urls", "daltedor_connect", string.Empty);
    }

    public async Task HandleCustomUriRequest(Uri uri, string postBody)
    {
      var method = uri.Host;
      var jsonResult = string.Empty;

      NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
      string commandId = query["commandId"] ?? string.Empty;
      // A missing timeStamp becomes "0", so a stamped answer always carries the field.
      string timeStamp = query["timeStamp"] ?? "0";

      switch (method)
      {
        case "client-info":
          jsonResult = ClientInfo();
          break;

        case "get-printer-info":
          jsonResult = GetPrinterInfo();
          break;

        case "get-scale-weight":
          jsonResult = GetWeight();
          break;

        // This is a fixed answer; no hardware or configuration is consulted.
        case "is-daltedor-client":
          jsonResult = "0";
          break;

        case "submit-print-job":
          jsonResult = await SubmitPrintJob(uri, postBody);
          break;

        case "set-user-info":
          // The bool result of the user-info update is not used, so this request always answers
          // "{}".
          await SetUserInfo(postBody);
          jsonResult = "{}";
          break;

        case "zero-scale":
          jsonResult = ResetScale(commandId);
          break;

        // An unknown method leaves jsonResult empty. With a commandId, that empty string is still
        // wrapped as {"timeStamp":...,"result":""}.
        default:
          Logger.Instance.LogError($"HardwareInterop.HandleCustomUriRequest():\tunknown method: {method}");
          break;
      }

      // Whether commandId is present decides the stamping. For submit-print-job, the serialized
      // PrintStatusPayload is an object, so it gains a timeStamp key next to its own Timestamp.
      if (!string.IsNullOrEmpty(commandId))
      {
        JsonResult = AddTimeStampToResponse(jsonResult, timeStamp);
      }
      else
      {
        JsonResult = jsonResult;
      }
    }

    /// <summary>
    /// Adds timeStamp to a JSON object, or wraps any other result. Example: {"w":5} with "9" gives
    /// {"w":5,"timeStamp":"9"}, while "1" gives {"timeStamp":"9","result":"1"}.
    /// </summary>
    private string AddTimeStampToResponse(string result, string timeStamp)
    {
      try
      {
        // If result already looks like valid JSON, add timeStamp to it
        if (!string.IsNullOrEmpty(result) && result.TrimStart().StartsWith("{") && result.TrimEnd().EndsWith("}"))
        {
          try
          {
            // Parse as dictionary to preserve all fields
            var resultJsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            // Any existing timeStamp key is overwritten, and the value is stored as a string, not
            // a number.
            resultJsonDictionary["timeStamp"] = timeStamp;
            return JsonConvert.SerializeObject(resultJsonDictionary);
          }
          catch
          {
            // If parsing fails, continue with default behavior
            Logger.Instance.LogDebug("AddTimeStampToResponse: Result is not valid JSON, using default wrapping.");
          }
        }

        // Default behavior for non-JSON results or parsing failures
        var responseObject = new
        {
          timeStamp,
          result
        };
        return JsonConvert.SerializeObject(responseObject);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.AddTimeStampToResponse(): exception: {ex}");
        // If wrapping fails, the caller gets the unstamped result instead of an exception.
        return result; // Return original result if processing fails
      }
    }


    /// <summary>
    /// Issues a GET to {base}/GetPrintJob?commandId=... and returns the response body. It returns
    /// "{}" when the URL is not configured, when the status is not a success, or when any exception
    /// occurs. SubmitPrintJob(Uri, string) treats "{}" as the signal to submit nothing.
    /// </summary>
    private async Task<string> GetPrintJobForCommandID(string commandId)
    {
      const string methodName = "HardwareInterop.GetPrintJobForCommandID()";
      Logger.Instance.LogDebug($"CommandID found in query string: {commandId}. Retrieving print job from DALTEDOR Connect Service.");
      string printJobResult = "{}";
      try
      {
        if (string.IsNullOrEmpty(_daltedorConnectBaseUrl))
        {
          Logger.Instance.LogError($"{methodName}: DALTEDORConnect URL not found in config.");
          return "{}";
        }

        string commandPrintJobApiUrl = $"{_daltedorConnectBaseUrl}/GetPrintJob?commandId={commandId}";
        Logger.Instance.LogDebug($"Making GET request to: {commandPrintJobApiUrl}");

        using (var httpClient = new HttpClient())
        {
          httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
          HttpResponseMessage response = await httpClient.GetAsync(commandPrintJobApiUrl);
          if (response.IsSuccessStatusCode)
          {
            printJobResult = await response.Content.ReadAsStringAsync();
            Logger.Instance.LogDebug($"Received print job data: {printJobResult}");
          }
          else
          {
            Logger.Instance.LogError($"{methodName}: Failed to retrieve print job from DALTEDOR Connect Service: {response.StatusCode}");
            return "{}";
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"{methodName}: Error retrieving print job from DALTEDOR Connect Service: {ex.Message}");
        return "{}";
      }

      return printJobResult;
    }

    /// <summary>
    /// Zeroes the scale and returns the ZeroScale result, converted with Convert.ToInt32, as text.
    /// When a commandId is given, that text is replaced by a fresh GetWeight reading, so the caller
    /// sees the weight after zeroing. This happens even if zeroing threw and was logged.
    /// </summary>
    public string ResetScale(string commandId)
    {
      string jsonResult = string.Empty;
      try
      {
        jsonResult = Convert.ToInt32(WindowsHardwareAPI.Instance.ZeroScale()).ToString();
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.ResetScale(): exception: {ex}");
      }

      if (!string.IsNullOrEmpty(commandId))
      {
        jsonResult = GetWeight();
      }

      return jsonResult;
    }

    /// <summary>
    /// Returns the scale reading's ToString text, or an empty string if the hardware call throws.
    /// GetPrinterInfo below follows the same pattern.
    /// </summary>
    public string GetWeight()
    {
      string jsonResult = string.Empty;
      try
      {
        jsonResult = WindowsHardwareAPI.Instance.GetWeight().ToString();
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.GetWeight(): exception: {ex}");
      }

      return jsonResult;
    }

    public string GetPrinterInfo()
    {
      string jsonResult = string.Empty;
      try
      {
        jsonResult = WindowsHardwareAPI.Instance.GetPrinterInfo();
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.GetPrinterInfo(): exception: {ex}");
      }

      return jsonResult;
    }

    /// <summary>
    /// Expects a JSON object with a "printJob" key, such as {"printJob":"abc"}. If the key is
    /// missing or the body is null, the exception is caught: PrintStatus becomes "failed: ..." and
    /// PrintJob echoes the whole body.
    /// </summary>
    public PrintJobResponse SubmitJsonPrintJob(string jsonBody)
    {
      var jobInfo = new PrintJobResponse();
      try
      {
        var jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonBody);
        string printJob = jsonDictionary["printJob"];
        jobInfo = SubmitPrintJob(printJob);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.DeserializeAndSubmitPrintJob(): exception: {ex}");
        jobInfo.PrintStatus = $"failed: {ex.Message}";
        jobInfo.PrintJob = jsonBody;
      }
      return jobInfo;
    }

    /// <summary>
    /// Returns PrintJob echoing the input and PrintStatus set to "succeeded" or "failed:
    /// &lt;message&gt;". CommandID is left for the caller to fill.
    /// </summary>
    public PrintJobResponse SubmitPrintJob(string printJob)
    {
      PrintJobResponse jobInfo = new();
      jobInfo.PrintJob = printJob;
      try
      {
        WindowsHardwareAPI.Instance.SubmitPrintJob(printJob);
        jobInfo.PrintStatus = $"succeeded";
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.SubmitPrintJob(): exception: {ex}");
        jobInfo.PrintStatus = $"failed: {ex.Message}";
      }
      return jobInfo;
    }

    /// <summary>
    /// Chooses the job source. With a commandId and a printJob parameter, the job is submitted
    /// directly and printJobRequest stays "{}", so the JSON path below is skipped. With a commandId
    /// but no printJob, the job is fetched from the service. Without a commandId, postBody is used.
    /// </summary>
    private async Task<string> SubmitPrintJob(Uri uri, string postBody)
    {
      NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
      string commandId = query["commandId"] ?? string.Empty;
      string timeStamp = query["timeStamp"] ?? "0";
      var printJob = query["printJob"] ?? string.Empty;
      string printJobRequest = "{}";
      PrintJobResponse jobInfo = null;

      if (!string.IsNullOrEmpty(commandId))
      {
        if (!string.IsNullOrEmpty(printJob))
        {
          jobInfo = SubmitPrintJob(printJob);
        }
        else
        {
          printJobRequest = await GetPrintJobForCommandID(commandId);
        }
      }
      else
      {
        printJobRequest = postBody;
        Logger.Instance.LogDebug("No CommandID found in query string. Using postBody as print job data.");
      }

      // A fetch that failed returns "{}", and so does a body that is literally "{}"; both leave
      // jobInfo as it was. Without a commandId, the null jobInfo then serializes to "null".
      if (!"{}".Equals(printJobRequest))
      {
        jobInfo = SubmitJsonPrintJob(printJobRequest);
        jobInfo.CommandID = commandId;
      }

      object result = null;
      if (!string.IsNullOrEmpty(commandId))
      {
        var statusObject = new
        {
          timeStamp,
          PrintStatus = jobInfo?.PrintStatus
        };
        var serializedStatus = JsonConvert.SerializeObject(statusObject);
        // PrintStatus here is itself a JSON string, such as
        // {"timeStamp":"123","PrintStatus":"succeeded"}. Its status is null when no job was
        // submitted. Timestamp is local time with its UTC offset.
        result = new PrintStatusPayload()
        {
          CommandID = commandId,
          PrintStatus = serializedStatus,
          Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz")
        };
      }
      else
      {
        result = jobInfo;
      }

      return JsonConvert.SerializeObject(result);
    }

    /// <summary>
    /// Stores the user info in the shared AppModel UserInfo, which parses it and saves it to disk,
    /// and then runs an update check. The check runs even when parsing failed. Any exception is
    /// logged and not rethrown.
    /// </summary>
    public async Task SetUserInfo(string userInfo)
    {
      try
      {
        AppModel.Instance.UserInfo.SetUserInfo(userInfo);
        AutoUpdate autoUpdate = new AutoUpdate(AppModel.Instance.UserInfo, AppModel.Instance.Config);
        await autoUpdate.CheckForUpdate();

      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.SetUserInfo(): {ex} exception: {ex}");
      }
    }

    /// <summary>
    /// Serializes the app, OS and WebView2 versions. If the web view or its CoreWebView2 is not yet
    /// available, the resulting exception is caught and an empty string is returned.
    /// </summary>
    public string ClientInfo()
    {
      string jsonResult = string.Empty;
      try
      {
        var clientInfo = new
        {
          AppVersion = AppModel.Instance.AppVersion,
          OsVersion = AppModel.Instance.OSVersion,
          WebView2Version = AppModel.Instance.MainWindow.webView.CoreWebView2.Environment.BrowserVersionString
        };
        jsonResult = JsonConvert.SerializeObject(clientInfo);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"HardwareInterop.ClientInfo():\texception: {ex}");
      }

      return jsonResult;
    }
  }
}
