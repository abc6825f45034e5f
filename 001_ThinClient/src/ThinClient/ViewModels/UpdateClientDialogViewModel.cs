/*
 * Bindable state for the update dialog. The mandatory flag and the details link decide which
 * controls are visible, the description is shown as text, and a command opens the details page.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using ThinClient.Models;

namespace ThinClient.ViewModels
{
    class UpdateClientDialogViewModel : BindableBase
    {
        private ICommand? _openDetailsWebpageCommand;
        private bool _mandatoryUpdate = false;
        private string _updateDescription = string.Empty;
        private string _detailsUrl = string.Empty;


        public UpdateClientDialogViewModel() { }

        public bool MandatoryUpdate
        {
            get { return _mandatoryUpdate; }
            // Raises change notices for the derived visibility and for Title, but not for
            // MandatoryUpdate itself. The dialog sets Title before this property, so the Title
            // notice raised here carries the new text.
            set
            {
                _mandatoryUpdate = value;
                RaisePropertyChanged("ShowOptionalUpdateControls");
                RaisePropertyChanged("Title");
            }
        }
        
        /// <summary>
        /// Mandatory updates hide the optional-update controls.
        /// </summary>
        public Visibility ShowOptionalUpdateControls
        {
            get
            {
                return MandatoryUpdate ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility ShowDetailsButton
        {
            get
            {
                // The details button is collapsed when there is no details URL, for example when
                // UpdateNagURL came back empty.
                return string.IsNullOrEmpty(DetailsUrl) ? Visibility.Collapsed : Visibility.Visible;
            }
        }


        /// <summary>
        /// Title has no change notice of its own; bindings see a new value only when the
        /// MandatoryUpdate setter raises Title.
        /// </summary>
        public string Title { get; set; } // This will appear in the window's title bar

        public string UpdateDescription
        {
            get { return _updateDescription; }
            set
            {
                _updateDescription = value;
                RaisePropertyChanged("UpdateDescription");
            }
        }

        public string DetailsUrl
        {
            get { return _detailsUrl; }
            set
            {
                _detailsUrl = value;
                RaisePropertyChanged("ShowDetailsButton");
            }
        }

        public ICommand OpenDetailsWebpageCommand
        {
            get
            {
                // The command is created on first read and reused afterwards; it passes DetailsUrl
                // to Utilities.StartProcess.
                return _openDetailsWebpageCommand ??= new DelegateCommand(() =>
                {
                    Utilities.StartProcess(DetailsUrl);
                });
            }
        }
    }
}
