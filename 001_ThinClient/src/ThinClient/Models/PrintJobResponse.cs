/*
 * JSON shapes for print results: PrintJobResponse uses camelCase names, and PrintStatusPayload
 * uses PascalCase names with a PrintStatus that holds a nested serialized JSON string.
 */
using Newtonsoft.Json;

namespace ThinClient.Models
{
  public class PrintJobResponse
  {
    [JsonProperty("commandId")]
    public string CommandID { get; set; }

    [JsonProperty("printStatus")]
    public string PrintStatus { get; set; }
    [JsonProperty("printJob")]
    public string PrintJob { get; set; }
  }

  public class PrintStatusPayload
  {
    [JsonProperty("CommandId")]
    public string CommandID { get; set; }

    [JsonProperty("PrintStatus")]
    public string PrintStatus { get; set; }
    [JsonProperty("Timestamp")]
    public string Timestamp { get; set; }
  }
}
