/*
 * A singleton that gives native code a stdcall callback taking an int, and re-raises each call as
 * the static CallbackReceived event.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;

namespace ThinClient.Models
{
  public class ScaleCallbackHandler
  {
    public static event Action<int> CallbackReceived;
    /// <summary>
    /// A static reference keeps the delegate reachable, so the garbage collector cannot reclaim it
    /// while native code still holds its function pointer.
    /// </summary>
    private static ScaleCallbackDelegate _callbackInstance;
    private static readonly Lazy<ScaleCallbackHandler> _instance = new(() => new ScaleCallbackHandler());

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ScaleCallbackDelegate(int parameter);

    public static ScaleCallbackHandler Instance => _instance.Value;

    private ScaleCallbackHandler()
    {
    }

    public ScaleCallbackDelegate Initialize()
    {
      _callbackInstance = OnCallbackReceived;
      Logger.Instance.Log("Callback handler initialized.");
      return _callbackInstance;
    }

    /// <summary>
    /// Forwards the value unchanged. If no handler is subscribed, the call is only logged.
    /// </summary>
    private static void OnCallbackReceived(int tenthsOfOunces)
    {
      Logger.Instance.Log($"Callback received from C++ DLL with parameter: {tenthsOfOunces}");
      CallbackReceived?.Invoke(tenthsOfOunces);
    }
  }
}
