/*
 * Reads a JSON file once at construction into a JObject and answers typed lookups by section, key
 * and optional subkey. Every read or parse error in the constructor propagates unchanged. GetValue
 * performs the lookup and conversion and returns a boxed value or null. The Get* wrappers turn
 * null into false plus a default out value.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace ThinClient.Models
{
  public class ThinClientConfig
  {
    private JObject data;

    public ThinClientConfig(string filePath)
    {
      try
      {
        string jsonContent = File.ReadAllText(filePath);
        data = JObject.Parse(jsonContent);
      }
      catch (FileNotFoundException)
      {
        throw;
      }
      catch (Newtonsoft.Json.JsonReaderException)
      {
        throw;
      }
      catch (Exception)
      {
        throw;
      }
    }

    public object GetValue<T>(string section, string key, string subkey = "")
    {
      string sectionValue = string.Empty;

      // The section must be a JSON object and array elements must be objects. Indexing a scalar by
      // key, or casting a non-object element, throws outside the try below.
      if (data?[section] != null)
      {
        if (data?[section][key] != null)
        {
          if (data[section][key].Type == JTokenType.Array)
          {
            if (!string.IsNullOrEmpty(subkey))
            {
              foreach (var token in data[section][key])
              {
                JObject item = (JObject)token;
                // The search stops at the first object that gave a non-empty value. A match whose
                // value is empty keeps the search going.
                if (!string.IsNullOrEmpty(sectionValue))
                {
                  break;
                }

                foreach (var property in item.Properties())
                {
                  if (property.Name == subkey)
                  {
                    sectionValue = property.Value.ToString();
                    break;
                  }
                }
              }
            }
          }
          else
          {
            // For a non-array value the subkey is ignored. An object value becomes its JSON text.
            sectionValue = data[section][key].ToString();
          }

          if (!string.IsNullOrEmpty(sectionValue))
          {
            try
            {
              if (typeof(T) == typeof(string))
              {
                return sectionValue;
              }
              else if (typeof(T) == typeof(int))
              {
                return Convert.ToInt32(sectionValue);
              }
              else if (typeof(T) == typeof(double))
              {
                return Convert.ToDouble(sectionValue);
              }
              else if (typeof(T) == typeof(decimal))
              {
                return Convert.ToDecimal(sectionValue);
              }
              else if (typeof(T) == typeof(bool))
              {
                // An unparsable bool gives false, not null, so GetBool cannot tell "false" apart
                // from "yes".
                return bool.TryParse(sectionValue, out var result) && result;
              }
              else
              {
                // Any type other than these five yields null even when the value exists.
                return null;
              }
            }
            catch (Exception ex)
            {
              // Conversion failures, such as "abc" read as int, are logged and reported as null,
              // the same as a missing key.
              Logger.Instance.LogError($"GetValue<T>(): unable to parse JSON value: section = {section}, key = {key}, subkey = {subkey}: exception: {ex}");
              return null;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns true only when the value was found and converted. Otherwise the out value is 0, and
    /// GetDecimal and GetInt below behave the same way.
    /// </summary>
    public bool GetDouble(out double returnValue, string section, string key, string subkey = "")
    {
      var value = GetValue<double>(section, key, subkey);
      if (value != null)
      {
        returnValue = (double)value;
        return true;
      }

      returnValue = 0.0;
      return false;
    }

    public bool GetDecimal(out decimal returnValue, string section, string key, string subkey = "")
    {
      var value = GetValue<decimal>(section, key, subkey);
      if (value != null)
      {
        returnValue = (decimal)value;
        return true;
      }

      returnValue = 0;
      return false;
    }

    public bool GetInt(out int returnValue, string section, string key, string subkey = "")
    {
      var value = GetValue<int>(section, key, subkey);
      if (value != null)
      {
        returnValue = (int)value;
        return true;
      }

      returnValue = 0;
      return false;
    }

    /// <summary>
    /// On a miss the out value is null, not an empty string.
    /// </summary>
    public bool GetString(out string returnValue, string section, string key, string subkey = "")
    {
      var value = GetValue<string>(section, key, subkey);
      if (value != null)
      {
        returnValue = (string)value;
        return true;
      }

      returnValue = null;
      return false;
    }

    /// <summary>
    /// Returns false for a missing entry, an unparsable entry, or a false entry.
    /// </summary>
    public bool GetBool(string section, string key, string subkey = "")
    {
      var value = GetValue<bool>(section, key, subkey);

      return value != null && (bool)value;
    }
  }
}
