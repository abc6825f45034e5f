/*
 * View model for the main window. It exposes the web app address, a transparent web-view
 * background and a context-menu flag read from config, and it implements Prism's IDialogAware with
 * members that do nothing.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Drawing;
using ThinClient.Models;

namespace ThinClient.ViewModels
{
    public class MainWindowViewModel : BindableBase, IDialogAware
    {
        public string Title { get; set; }
        public Uri WebAppUri => AppModel.Instance.WebAppUri;
        public Color WebViewBackgroundColor => Color.Transparent;
        private readonly IDialogService _dialogService;

        private bool _hasContextMenuSettingBeenRead = false;
        private bool _isContextMenuEnabled = false;
        /// <summary>
        /// Reads ui/edge_context_menu from the config on first access only and caches the value, so
        /// later config changes do not reach the view.
        /// </summary>
        public bool IsContextMenuEnabled
        {
            get
            {
                if (!_hasContextMenuSettingBeenRead)
                {
                    _isContextMenuEnabled = AppModel.Instance.Config.GetBool("ui", "edge_context_menu");
                    _hasContextMenuSettingBeenRead = true;

                    return _isContextMenuEnabled;
                }
                else
                {
                    return _isContextMenuEnabled;
                }
            }
        }


        /// <summary>
        /// This constructor leaves Title and the dialog service null.
        /// </summary>
        public MainWindowViewModel() { }

        public MainWindowViewModel(IDialogService dialogService)
        {
            Logger.Instance.Log("MainWindowViewModel initializing...");
            _dialogService = dialogService;
            Title = "PostDesk";
        }


        #region IDialogAware

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog() { return true; }

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters parameters){ }

        #endregion
    }
}
