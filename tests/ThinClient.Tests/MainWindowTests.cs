/*
 * Checks that a new main window view model has the expected title, a web postage address with
 * mode=client and the app version appended, and its context menu off.
 */
using ThinClient.Models;
using ThinClient.ViewModels;
using Xunit;

namespace ThinClient.Tests
{
    [Collection("program")]
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowShowsTheConfiguredWebPostageAddress()
        {
            var viewModel = new MainWindowViewModel(new Prism.Services.Dialogs.DialogService());

            Assert.Equal("PostDesk", viewModel.Title);
            Assert.Equal("http://localhost:58080/webpostage?mode=client&ver=" + AppModel.Instance.AppVersion, viewModel.WebAppUri.ToString());
            Assert.False(viewModel.IsContextMenuEnabled);
        }
    }
}
