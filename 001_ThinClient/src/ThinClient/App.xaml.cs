using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Prism.Ioc;
using Prism.Unity;

using Newtonsoft.Json;

using daltedor.common.dotnetex.exceptions;

using ThinClient.Interfaces;
using ThinClient.Models;
using ThinClient.Views;

namespace ThinClient
{
    public partial class App : PrismApplication
    {
        public bool newRuntimeEventHandled = false;
        private System.Windows.Forms.NotifyIcon _notifyIcon;

        private static Mutex _singleAppMutex;

        private MainWindow _mainWindow;

        private MemoryMappedFileManager _memoryMappedFileManager;
        private CustomUrlHandler _customUrlHandler;

        public App()
        {
            bool createdNew;
            // initiallyOwned is true, so the first instance holds this named mutex from here until
            // PrepareToExit releases it; createdNew is false when another process already created
            // it. ReleaseMutex later has to run on this same thread.
            _singleAppMutex = new Mutex(true, "Rensarex", out createdNew);

            // Process command line arguments
            ProcessCommandLineArgs();

            // If this is the first instance, create the memory-mapped file listener
            if (createdNew)
            {
                InitializeWindowsHardwareAPI();
                // Only the first instance listens; later instances just write to the mapped file
                // and exit, and OnDataReceived handles what they send.
                _memoryMappedFileManager = new MemoryMappedFileManager(OnDataReceived);
            }

            // If we have a pending URL (either from a URL launch or second instance), process it
            if (AppModel.Instance.PendingUrl != null)
            {
                // This also runs in the first instance when it was launched with a URL, so its own
                // listener receives the URL.
                try
                {
                    // Try to pass URL to first instance
                    MemoryMappedFileManager.SendDataToExistingInstance(AppModel.Instance.PendingUrl.ToString());
                    Logger.Instance.Log("Passed URL to first instance: " + AppModel.Instance.PendingUrl);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogError("Error passing URL to first instance: " + ex.Message);
                }
            }
            else if (!createdNew && !AppModel.Instance.IsTrayMode)
            {
                // If no URL was passed and this is not the first instance, signal the first instance to show the main window
                // unless we're in tray mode
                try
                {
                    MemoryMappedFileManager.SendDataToExistingInstance("SHOW_MAIN_WINDOW");
                    Logger.Instance.Log("Signaled first instance to show main window");
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogError("Error signaling first instance to show main window: " + ex.Message);
                }

                // This is a non-tray instance that didn't receive a URL, so we should exit
                Environment.Exit(0);
            }

            // Process is not the only instance (non-first instance)
            if (!createdNew)
            {
                Environment.Exit(0);
            }

            else
            {
                // The tray icon exists only in the first instance, and only when it was started
                // with /tray.
                if (AppModel.Instance.IsTrayMode)
                {
                    CreateNotifyIcon();
                }
            }

            // Create custom URL handler
            _customUrlHandler = new CustomUrlHandler();
            AppModel.Instance.CustomUrlHandler = _customUrlHandler;
            _customUrlHandler.InitializeCallbackHandler();

            if (!AppModel.Instance.IsTrayMode)
            {
                // Show splash screen without blocking UI thread
                var ss = new SplashScreen("assets/Stamps-Splash-Red-on-White.png");
                // Show the splash screen and fade in
                ss.Show(autoClose: true);
            }

            InitializeComponent();

            // Set after InitializeComponent so it replaces any AdditionalArgs entry loaded from
            // App.xaml.
            Resources["AdditionalArgs"] = "--enable-features=ThirdPartyStoragePartitioning,PartitionedCookies";

            // Let the Log know we are launching the Application.
            Logger.Instance.Log("Application launching.");
        }

        private void ProcessCommandLineArgs()
        {
            // Default to non-tray mode
            AppModel.Instance.IsTrayMode = false;

            string[] args = Environment.GetCommandLineArgs();

            // Log all command line args for debugging
            Logger.Instance.LogDebug("Command line arguments: " + string.Join(", ", args));

            bool debugFlag = false;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                // Log each argument with its index and content
                Logger.Instance.LogDebug($"Argument[{i}]: '{arg}'");

                // The match is exact and case-sensitive. args[0] is the executable path and is
                // scanned too. If several arguments contain the scheme, the last one becomes
                // PendingUrl.
                if (arg.Equals("/tray"))
                {
                    Logger.Instance.Log("Tray mode activated.");
                    AppModel.Instance.IsTrayMode = true;
                }

                else if (arg.Equals("/debug"))
                {
                    Logger.Instance.Log("Debug mode activated.");
                    debugFlag = true;
                }

                else if (arg.Contains("stamps-com-native-app:"))
                {
                    // Store the URL argument for later processing
                    AppModel.Instance.PendingUrl = arg;
                }
            }

            // Additional debug logging after args have been processed
            if (debugFlag)
            {
                Logger.Instance.Log("Debug mode: Dumping additional diagnostic information");
                Logger.Instance.Log("Current directory: " + Environment.CurrentDirectory);
                Logger.Instance.Log("Application path: " + AppDomain.CurrentDomain.BaseDirectory);
                Logger.Instance.Log($"OS version: {Environment.OSVersion}");
                Logger.Instance.Log($"CLR version: {Environment.Version}");
                Logger.Instance.Log("Machine name: " + Environment.MachineName);
                Logger.Instance.Log("User name: " + Environment.UserName);
                Logger.Instance.Log($"Process ID: {Process.GetCurrentProcess().Id}");
                Logger.Instance.Log("PendingUrl is set to: " + AppModel.Instance.PendingUrl);
            }
        }

        /// <summary>
        /// async void, so the try block is the only place errors from ProcessUrlAsync are caught;
        /// anything escaping it would not reach the caller.
        /// </summary>
        private async void OnDataReceived(string data)
        {
            try
            {
                // Handle special signal to show main window
                if (data == "SHOW_MAIN_WINDOW")
                {
                    Logger.Instance.Log("Received signal to show main window");
                    // The callback may arrive off the UI thread, so the window is shown through
                    // the dispatcher. Invoke blocks until that is done.
                    Current.Dispatcher.Invoke(() =>
                    {
                        ShowMainWindow();
                    });
                    return;
                }

                // Handle URL
                var uri = _customUrlHandler.ParseUrl(data);

                if (uri != null)
                {
                    await _customUrlHandler.ProcessUrlAsync(uri);
                }

                else
                {
                    Logger.Instance.LogError("Failed to parse URL from second instance: " + data);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError("Error processing URL from second instance: " + ex.Message);
            }
        }

        private void InitializeWindowsHardwareAPI()
        {
            AppModel.Instance.Config.GetString(out string logFolderName, StringResources.ConfigKeys.Resources, StringResources.ConfigKeys.LogFolderName, "");

            // Will log to a folder in the User's Temp folder
            string logPath = Path.Combine(Path.GetTempPath(), logFolderName);

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            // Path to Installation Location to find Windows Hardware API file.
            var binPath = AppDomain.CurrentDomain.BaseDirectory;

            // Configure Windows Hardware API.
            WindowsHardwareAPI.Instance.Configure(binPath, logFolderName);
        }

        /// <summary>
        /// Marking the exception handled keeps the application running after it is logged.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(e.Exception);
            e.Handled = true;
        }

        #region Prism Setup
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register the AppModel service to use as a singleton in the Prim IoC Dependency Injection Container
            containerRegistry.RegisterSingleton<IAppModel, AppModel>();
        }

        private Window CreateMainWindow()
        {
            _mainWindow = Container.Resolve<MainWindow>();
            // Clearing the field on close lets ShowMainWindow build a fresh window the next time
            // it is needed.
            _mainWindow.Closed += (s, e) => _mainWindow = null;
            return _mainWindow;
        }

        private void CreateNotifyIcon()
        {
            string iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "StampsTrayIcon.ico");

            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(iconPath),
                Visible = true,
                Text = StringResources.AppTitle,
            };
            _notifyIcon.DoubleClick += NotifyIcon_DoubleClick;
            
            var contextMenu = new System.Windows.Forms.ContextMenu();
            contextMenu.MenuItems.Add("Launch Rensarex", (s, e) => ShowMainWindow());
            contextMenu.MenuItems.Add("Exit Rensarex", (s, e) => ExitApplication());
            
            _notifyIcon.ContextMenu = contextMenu;
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        /// <summary>
        /// In tray mode no window is created at startup; the main window appears later through
        /// ShowMainWindow.
        /// </summary>
        protected override Window CreateShell()
        {
            if (!AppModel.Instance.IsTrayMode)
            {
                return CreateMainWindow();
            }

            else
            {
                return null;
            }
        }
        #endregion

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case null is passed and an empty
            // entry is written.
            LogException(e.ExceptionObject as Exception);
        }

        private void ExitApplication()
        {
            // Log the event
            Logger.Instance.Log("Application terminating from tray.");

            // Shutdown leads to OnExit, which calls PrepareToExit again. The mutex field is set to
            // null, so the mutex is released only once.
            PrepareToExit();

            // Ensure we're on the UI thread before shutting down
            Current.Dispatcher.Invoke(() =>
            {
                // Shutdown the application on the correct thread
                Current.Shutdown();
            });
        }

        private void LogException(Exception ex)
        {
            // Writes straight to the startup log file instead of going through the Logger
            // instance.
            File.AppendAllText(Logger.StartupLogPath, $"{DateTime.Now}: {ex}\n");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Override the unhandled exception handler
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Both handlers are attached before base.OnStartup, so failures during shell creation
            // are logged too.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // Log Application Start
            Logger.Instance.Log("Application starting...");
            base.OnStartup(e);
        }

        private void ShowMainWindow()
        {
            // Switch mode flag to false since we're showing the window
            AppModel.Instance.IsTrayMode = false;

            // Show the main window, creating it only if there is none yet
            if (_mainWindow == null)
            {
                // The return value is ignored; CreateMainWindow assigns _mainWindow itself.
                CreateShell();
            }

            // Restore and activate main window
            _mainWindow.Show();
            _mainWindow.WindowState = WindowState.Normal;
            _mainWindow.Activate();
        }

        private void PrepareToExit()
        {
            // Clean up the file mapping
            _memoryMappedFileManager?.Dispose();
            // The null check makes a second call skip the mutex, since ReleaseMutex throws when
            // the mutex is not owned.
            if (_singleAppMutex != null)
            {
                _singleAppMutex.ReleaseMutex();
                _singleAppMutex.Dispose();
                _singleAppMutex = null;
            }

            // Cleanup tray icon
            _notifyIcon?.Dispose();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Log the event
            Logger.Instance.Log("Application terminating from main window.");

            PrepareToExit();

            base.OnExit(e);

            // Ensure we're on the UI thread before shutting down
            Current.Dispatcher.Invoke(() =>
            {
                // Shutdown the application on the correct thread
                Current.Shutdown();
            });
        }
    }
}
