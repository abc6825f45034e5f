using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace ThinClient.Models
{
  /// <summary>
  /// Persisted as JSON under LocalApplicationData\Rensarex\UserInfo.json.
  /// </summary>
  public class UserInfo
  {
    /// <summary>
    /// Static, so LoadUserInfo can use it without an instance; each constructor sets it to the same
    /// value.
    /// </summary>
    private static string _userInfoFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rensarex"), "UserInfo.json");
    public string UserName { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string EmailAddress { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }
    public bool IsInactive { get; set; }
    public int StatusId { get; set; }

    public UserInfo()
    {
      _userInfoFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rensarex"), "UserInfo.json");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UserInfo"/> class.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="firstName">The first name.</param>
    /// <param name="lastName">The last name.</param>
    /// <param name="emailAddress">The email address.</param>
    /// <param name="phone">The phone.</param>
    /// <param name="companyName">Name of the company.</param>
    /// <param name="dateCreated">The date created.</param>
    /// <param name="isInactive">if set to <c>true</c> [is inactive].</param>
    /// <param name="statusId">The status id.</param>
    public UserInfo(string userName, string firstName = "", string lastName = "", string emailAddress = "", string phone = "", string companyName = "",
           DateTime dateCreated = default, bool isInactive = false, int statusId = 0) : this()
    {
      UserName = userName;
      FirstName = firstName;
      LastName = lastName;
      EmailAddress = emailAddress;
      Phone = phone;
      CompanyName = companyName;
      DateCreated = dateCreated;
      IsInactive = isInactive;
      StatusId = statusId;
    }

    /// <summary>
    /// Sets the user information.
    /// </summary>
    /// <param name="userInfoJson">The user information json.</param>
    public bool SetUserInfo(string userInfoJson)
    {
      try
      {
        // Keys must match exactly, and absent keys keep their current values.
        JObject jsonObject = JObject.Parse(userInfoJson);

        if (jsonObject["UserName"] != null)
          UserName = jsonObject["UserName"].ToString();
        if (jsonObject["FirstName"] != null)
          FirstName = jsonObject["FirstName"].ToString();
        if (jsonObject["LastName"] != null)
          LastName = jsonObject["LastName"].ToString();
        if (jsonObject["EmailAddress"] != null)
          EmailAddress = jsonObject["EmailAddress"].ToString();
        if (jsonObject["Phone"] != null)
          Phone = jsonObject["Phone"].ToString();
        if (jsonObject["CompanyName"] != null)
          CompanyName = jsonObject["CompanyName"].ToString();
        // A parse failure here or below returns false. Fields assigned before it stay changed in
        // memory but are not saved.
        if (jsonObject["DateCreated"] != null)
          DateCreated = DateTime.Parse(jsonObject["DateCreated"].ToString());
        if (jsonObject["IsInactive"] != null)
          IsInactive = bool.Parse(jsonObject["IsInactive"].ToString());
        if (jsonObject["StatusId"] != null)
          StatusId = int.Parse(jsonObject["StatusId"].ToString());

        // Saving is reached only after every present field parsed. A failed save is only logged,
        // and true is still returned.
        SaveUserInfo();
        return true;
      }
      catch (Exception ex)
      {
        Logger.Instance.LogError($"UserInfo.SetUserInfo(): exception: {ex}");
        return false;
      }
    }

    /// <summary>
    /// Loads the user information from a JSON file.
    /// </summary>
    public static UserInfo LoadUserInfo()
    {
      // Null when the file is missing or its JSON cannot be read.
      return Utilities.LoadFromJsonFile<UserInfo>(_userInfoFilePath);
    }

    /// <summary>
    /// Saves data to a JSON file.
    /// </summary>
    public void SaveUserInfo()
    {
      Utilities.SaveToJsonFile<UserInfo>(this, _userInfoFilePath);
    }
  }
}
