/*
 * Holds the fixed strings the client shares: top-level names for its files and app, then nested
 * classes that group strings by purpose. These cover configuration and user-info JSON keys, native
 * DLL function names, native-app command names, endpoint and query names, print status values and
 * Windows registry lookups. Every member is a const, so C# compiles its value into each place that
 * uses it, and code built from other projects must be rebuilt to pick up a change.
 */
using System;

namespace ThinClient
{
    // For consistency with other applications, do not change these strings!
    public class StringResources
    {
        #region static-fields
        /// <summary>
        /// AppTitle, Company and InstallDir hold the same text but are separate constants, so
        /// editing one leaves the others unchanged.
        /// </summary>
        public const string AppTitle = "Rensarex";
        public const string Company = "Rensarex";
        /// <summary>
        /// This, StartupLogFileName and UserInfoFile are bare file names with no directory part.
        /// </summary>
        public const string ConfigFile = "ThinClient.json";
        public const string Copyright = "Copyright © 2025 Rensarex Inc. All Rights Reserved.";
        /// <summary>
        /// The text of an empty JSON object.
        /// </summary>
        public const string DefaultJson = "{}";
        public const string StartupLogFileName = "StampsStartup.log";
        public const string InstallDir = "Rensarex";
        public const string UserInfoFile = "UserInfo.json";

        /// <summary>
        /// The registered MIME type for JSON.
        /// </summary>
        public const string JsonContentType = "application/json";

        // Memory-mapped file constants
        public const string MemoryMappedUrlFileName = "ThinClientMemoryMappedUrlFile";
        public const string UrlAvailableEventName = "ThinClientUrlAvailableEvent";
        public const string MemoryMappedFileCheckThreadName = "MemoryMappedFileCheckThread";
        #endregion

        #region ClientUpdateKeys
        /// <summary>
        /// ProductID is the text "7", not a number.
        /// </summary>
        public class ClientUpdateKeys
        {
            public const string OemID = "YOUR-OEM-ID";
            public const string Bit64 = "64bit";
            public const string Bit32 = "32bit";
            public const string ProductID = "7";
        }
        #endregion

        #region ConfigKeys
        /// <summary>
        /// Key casing is not uniform: most keys are lowercase with underscores, while the Resources
        /// group uses capitals. Copy each key exactly as written.
        /// </summary>
        public class ConfigKeys
        {
            public const string Urls = "urls";
            public const string WebPostage = "webpostage";
            public const string DALTEDORConnect = "daltedor_connect";
            public const string LogToServerUrl = "log_to_server_url";
            public const string AutoupdateUrl = "autoupdate_url";

            public const string Resources = "Resources";
            public const string LogFolderName = "Log_folder_Name";
            public const string LaunchAppName = "Launch_App_Name";
            public const string ApplicationName = "Application_Name";
            public const string CCNumber = "CC_Number";

            public const string Logging = "logging";
            public const string ValidLogLevels = "valid_log_levels";

            /// <summary>
            /// Nine level names, from none through trace, all lowercase.
            /// </summary>
            public const string None = "none";
            public const string Fatal = "fatal";
            public const string Critical = "critical";
            public const string Error = "error";
            public const string Warning = "warning";
            public const string Notice = "notice";
            public const string Information = "information";
            public const string Debug = "debug";
            public const string Trace = "trace";

            public const string ErrorCodes = "error_codes";

            /// <summary>
            /// Each error-code constant's value is the same text as its own name.
            /// </summary>
            public const string TC_ERROR_NONE = "TC_ERROR_NONE";
            public const string TC_GENERAL_ERROR = "TC_GENERAL_ERROR";
            public const string TC_INFO_ERROR = "TC_INFO_ERROR";
            public const string TC_CONNECTION_ERROR = "TC_CONNECTION_ERROR";
            public const string TC_SERVER_ERROR = "TC_SERVER_ERROR";
            public const string TC_JSON_ERROR = "TC_JSON_ERROR";

            /// <summary>
            /// These three keys and the three UI keys below are lowercase with underscores, like
            /// the other JSON keys above.
            /// </summary>
            public const string Level = "level";
            public const string AlwaysLogLevel = "always_log_level";
            public const string LogToServerLevel = "log_to_server_level";

            public const string UI = "ui";
            public const string EdgeContextMenu = "edge_context_menu";
            public const string EnableDevTools = "enable_dev_tools";
        }
        #endregion

        #region UserInfoKeys
        /// <summary>
        /// These keys use PascalCase, unlike the lowercase keys in ConfigKeys.
        /// </summary>
        public class UserInfoKeys
        {
            public const string UserName = "UserName";
            public const string FirstName = "FirstName";
            public const string LastName = "LastName";
            public const string EmailAddress = "EmailAddress";
            public const string Phone = "Phone";
            public const string CompanyName = "CompanyName";
            public const string DateCreated = "DateCreated";
            public const string IsInactive = "IsInactive";
            public const string StatusId = "StatusId";
        }
        #endregion

        #region PropertyNames
        public class PropertyNames
        {
            public const string WebAppUri = "WebAppUri";
        }
        #endregion

        #region InteropKeys
        public class InteropKeys
        {
            /// <summary>
            /// The value includes the .dll extension. The next four values are function names
            /// inside that library.
            /// </summary>
            public const string WindowsHardwareApiDLL = "WindowsHardwareAPIWrapper.dll";
            public const string ZeroScaleMethod = "ZeroTheScale";
            public const string GetWeightMethod = "GetTenthsOfOunces";
            public const string GetPrinterInfoMethod = "GetPrinterInfo";
            public const string SubmitPrintJobMethod = "SubmitPrintJob";

            /// <summary>
            /// Has the same value, printJob, as QueryKeys.PrintJob.
            /// </summary>
            public const string PrintJob = "printJob";
        }
        #endregion

        #region NativeApp
        /// <summary>
        /// Command names are lowercase words joined by hyphens. UrlScheme fits URI scheme syntax,
        /// which allows letters, digits, plus, period and hyphen.
        /// </summary>
        public class NativeApp
        {
            public const string ClientInfo = "client-info";
            public const string GetPrinterInfo = "get-printer-info";
            public const string GetScaleWeight = "get-scale-weight";
            public const string IsDaltedorClient = "is-daltedor-client";
            public const string SetUserInfo = "set-user-info";
            public const string SubmitPrintJob = "submit-print-job";
            public const string ZeroScale = "zero-scale";
            public const string UrlScheme = "stamps-com-native-app";
        }
        #endregion

        #region DALTEDORConnect
        public class DALTEDORConnect
        {
            /// <summary>
            /// A .NET custom format string. MM is the month and mm the minute, HH is a 24-hour
            /// hour, and zzz adds the UTC offset in hours and minutes, such as +02:00.
            /// </summary>
            public const string TimestampFormat = "yyyy-MM-dd HH:mm:ss zzz";
        }
        #endregion
        #region DALTEDORConnectEndpoints
        public class DALTEDORConnectEndpoints
        {
            /// <summary>
            /// EndpointNotSupported is PascalCase, while the four endpoint names after it are all
            /// lowercase.
            /// </summary>
            public const string EndpointNotSupported = "EndpointNotSupported";
            public const string SetPrinterInfo = "setprinterinfo";
            public const string SetPrintStatus = "setprintstatus";
            public const string SetWeight = "setweight";
            public const string SetClientInfo = "setclientinfo";
        }
        #endregion
        #region PrintStatus
        public class PrintStatus
        {
            /// <summary>
            /// Refer to this field by its name as declared. Its value is the full lowercase word
            /// succeeded.
            /// </summary>
            public const string Succeded = "succeeded";
            public const string Failed = "failed";
        }
        #endregion
        #region QueryKeys
        public class QueryKeys
        {
            public const string Ver = "ver";
            public const string CommandId = "commandId";
            /// <summary>
            /// This member name starts with a lowercase letter, matching its value, unlike the
            /// other members of the class.
            /// </summary>
            public const string timeStamp = "timeStamp";
            public const string PrintJob = "printJob";
        }
        #endregion

        #region RegistryKeys
        public class RegistryKeys
        {
            /// <summary>
            /// A verbatim string, so the backslashes are literal path separators, not escape
            /// sequences. This is the Windows key that holds the values named in VersionKeys.
            /// </summary>
            public const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        }
        #endregion

        #region VersionKeys
        /// <summary>
        /// Value names read under the CurrentVersion registry key.
        /// </summary>
        public class VersionKeys
        {
            public const string CurrentBuild = "CurrentBuild";
            public const string DisplayVersion = "DisplayVersion";
            public const string ProductName = "ProductName";
        }
        #endregion
    }
}
