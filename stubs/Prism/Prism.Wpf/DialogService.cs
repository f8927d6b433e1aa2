// Stand-in for Prism.Dialogs.DialogService and DialogWindow (Prism.Wpf package).
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Dialogs
{
    /// <summary>
    /// The window that hosts a dialog view; its title follows the view model's Title.
    /// </summary>
    public class DialogWindow : Window
    {
        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            SetBinding(TitleProperty, new Binding("Title"));
        }

        public IDialogResult Result { get; set; }
    }

    /// <summary>
    /// Shows a dialog view registered with RegisterDialog in a <see cref="DialogWindow"/>.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerExtension _container;

        public DialogService(IContainerExtension container)
        {
            _container = container;
        }

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            => ShowDialogInternal(name, parameters, callback, false);

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            => ShowDialogInternal(name, parameters, callback, true);

        private void ShowDialogInternal(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool isModal)
        {
            var view = _container.Resolve(typeof(object), name) as FrameworkElement
                ?? throw new InvalidOperationException($"The dialog '{name}' is not a FrameworkElement.");
            if (ViewModelLocator.GetAutoWireViewModel(view) != false && view.DataContext == null)
                ViewModelLocator.AutoWire(view);

            var viewModel = view.DataContext as IDialogAware
                ?? throw new InvalidOperationException($"The view model of dialog '{name}' must implement IDialogAware.");

            // Prism resolves the hosting window from the container as IDialogWindow and applies
            // the view's Dialog.WindowStyle. Here a plain DialogWindow is always created, and any
            // window style set on the view is ignored.
            var window = new DialogWindow { Content = view, DataContext = viewModel };
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsLoaded)
                window.Owner = owner;

            DialogUtilities.InitializeListener(viewModel, result =>
            {
                window.Result = result;
                window.Close();
            });

            CancelEventHandler closing = (s, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.Closing += closing;
            window.Closed += (s, e) =>
            {
                window.Closing -= closing;
                viewModel.OnDialogClosed();
                callback?.Invoke(window.Result ?? new DialogResult());
                window.Content = null;
                window.DataContext = null;
            };

            viewModel.OnDialogOpened(parameters ?? new DialogParameters());

            if (isModal)
                window.ShowDialog();
            else
                window.Show();
        }
    }
}
