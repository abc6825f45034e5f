// Stand-in for Prism (Prism.Unity, Prism.Wpf, Prism.Core), which the package registry does not serve.
// Only the members that ThinClient calls; the container work is handed to the Unity container package.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;
    using Prism.Services.Dialogs;

    public abstract class PrismApplication : Application
    {
        private class UnityContainerExtension : IContainerRegistry, IContainerProvider
        {
            private readonly IUnityContainer Instance = new UnityContainer();

            public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Instance.RegisterSingleton<TFrom, TTo>();

            public T Resolve<T>() => Instance.Resolve<T>();
        }

        public IContainerProvider Container { get; private set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainerExtension();
            container.RegisterSingleton<IDialogService, DialogService>();
            Container = container;
            RegisterTypes(container);

            Window shell = CreateShell();
            if (shell != null)
            {
                MainWindow = shell;
                shell.Show();
            }
        }
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogService { }

    public class DialogService : IDialogService { }

    public interface IDialogParameters { }

    public interface IDialogResult { }

    public interface IDialogAware
    {
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>
        /// This stub stores a null action without complaint, and it fails only when Execute runs;
        /// Prism's constructor throws ArgumentNullException instead.
        /// </summary>
        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Handlers are discarded here, so this event never fires; Prism's DelegateCommand keeps
        /// the handlers and raises the event from RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
