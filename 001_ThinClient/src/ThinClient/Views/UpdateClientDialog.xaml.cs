/*
 * Code-behind for the update window. Each property keeps a local copy of its value and forwards it
 * to the view model held in DataContext. OK sets DialogResult to true, so ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;
using ThinClient.ViewModels;

namespace ThinClient.Views
{
    public partial class UpdateClientDialog : Window
    {
        private string _updateDescription = string.Empty;
        private string _detailsUrl = string.Empty;
        private bool _mandatoryUpdate;

        public UpdateClientDialog()
        {
            InitializeComponent();
        }

        public bool MandatoryUpdate
        {
            get { return _mandatoryUpdate; }
            set
            {
                _mandatoryUpdate = value;
                // Expects DataContext to already hold an UpdateClientDialogViewModel when this
                // setter runs; a null DataContext leads to a NullReferenceException and any other
                // type to an InvalidCastException. Title is set first because vm.MandatoryUpdate
                // raises the Title change notice.
                UpdateClientDialogViewModel vm = (UpdateClientDialogViewModel)DataContext;
                vm.Title = _mandatoryUpdate ? "Update Required" : "Update PostDesk";
                vm.MandatoryUpdate = value;
            }
        }

        public string UpdateDescription
        {
            get { return _updateDescription; }
            set
            {
                _updateDescription = value;
                ((UpdateClientDialogViewModel)DataContext).UpdateDescription = value;
            }
        }

        public string DetailsUrl
        {
            get { return _detailsUrl; }
            set
            {
                _detailsUrl = value;
                ((UpdateClientDialogViewModel)DataContext).DetailsUrl = value;
            }
        }

        public void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a left-button press on the title bar element drag the whole window.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and becomes the return value of
            // ShowDialog.
            DialogResult = true;
        }
    }
}
