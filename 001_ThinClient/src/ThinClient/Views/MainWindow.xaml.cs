/*
 * Persists the window's size and position between runs through the user settings: the constructor
 * restores the saved bounds and closing saves them again. It also registers the window with the
 * shared application model. Once WebView2 has finished starting, the view model's flag decides
 * whether the browser shows its default context menus.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using ThinClient.Models;
using ThinClient.Properties;
using ThinClient.ViewModels;

namespace ThinClient.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow(MainWindowViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            AppModel.Instance.MainWindow = this;

            // 0 means the placement was never saved
            if (Settings.Default.WindowHeight != 0)
            {
                Height = Settings.Default.WindowHeight;
                Width = Settings.Default.WindowWidth;
                Top = Settings.Default.WindowTop;
                Left = Settings.Default.WindowLeft;
            }
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = ((MainWindowViewModel)DataContext).IsContextMenuEnabled;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // RestoreBounds holds the normal-state bounds, so a window closed while maximized or
            // minimized still stores its normal size and position.
            Settings.Default.WindowHeight = RestoreBounds.Height;
            Settings.Default.WindowWidth = RestoreBounds.Width;
            Settings.Default.WindowTop = RestoreBounds.Top;
            Settings.Default.WindowLeft = RestoreBounds.Left;
            Settings.Default.Save();
        }
    }
}
