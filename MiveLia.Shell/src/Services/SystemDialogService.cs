/*
 * Puts the system file and folder pickers, Prism's dialog service and a hand-built dialog window
 * behind one service. The pickers return null when the user cancels, and they map null
 * directories, titles and file names to empty strings. The error, warning, info and question
 * methods all funnel into ShowMessageBox, which packs their arguments into parameters for the
 * registered message box dialog. ShowDialog<TView, TViewModel> instead builds a DialogWindow
 * itself and drives the view model's opened, close and closed calls.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Constants;
using Prism.Dialogs;
using Prism.Ioc;

namespace MiveLia.Shell.Services;

/// <summary>
/// File and folder pickers of the system, and the shell's dialogs shown through Prism.
/// </summary>
internal class SystemDialogService : ISystemDialogService
{
    private readonly IDialogService _dialogService;
    private readonly IContainerProvider _container;

    public SystemDialogService(IDialogService dialogService, IContainerProvider container)
    {
        _dialogService = dialogService;
        _container = container;
    }

    public string ShowOpenDirectoryBrowserDialog(string initialDirectory = null, string title = null)
    {
        var dialog = new OpenFolderDialog { InitialDirectory = initialDirectory ?? string.Empty, Title = title ?? string.Empty };
        // ShowDialog returns a nullable bool, so a false or a null outcome both give null here.
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }

    public string[] ShowOpenFilesBrowserDialog(string filter, string initialDirectory = null)
    {
        var dialog = new OpenFileDialog { Filter = filter, InitialDirectory = initialDirectory ?? string.Empty, Multiselect = true };
        // Multiselect lets the user pick several files, and FileNames holds them all.
        return dialog.ShowDialog() == true ? dialog.FileNames : null;
    }

    public string ShowOpenFileBrowserDialog(string filter, string initialDirectory = null)
    {
        var dialog = new OpenFileDialog { Filter = filter, InitialDirectory = initialDirectory ?? string.Empty };
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string ShowSaveFileBrowserDialog(string filter, string initialDirectory = null, string defaultFileName = null)
    {
        var dialog = new SaveFileDialog { Filter = filter, InitialDirectory = initialDirectory ?? string.Empty, FileName = defaultFileName ?? string.Empty };
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        // A null parameter set is replaced by an empty one, so Prism and the dialog always receive
        // parameters.
        _dialogService.Show(name, parameters ?? new DialogParameters(), callback);
    }

    public void ShowDialog(string name, IDialogParameters parameters = null, Action<IDialogResult> callback = null)
    {
        _dialogService.ShowDialog(name, parameters ?? new DialogParameters(), callback);
    }

    public IDialogResult ShowErrorDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, string yesText = "_Yes", string noText = "_No",
        string okText = "_OK", string cancelText = "_Cancel", string checkboxText = "Do this for all items", bool showCheckbox = false)
        => ShowMessageBox(MessageBoxImage.Error, "Error", null, message, buttons, yesText, noText, okText, cancelText, checkboxText, showCheckbox);

    public IDialogResult ShowWarningDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, string yesText = "_Yes", string noText = "_No",
        string okText = "_OK", string cancelText = "_Cancel", string checkboxText = "Do this for all items", bool showCheckbox = false)
        => ShowMessageBox(MessageBoxImage.Warning, "Warning", null, message, buttons, yesText, noText, okText, cancelText, checkboxText, showCheckbox);

    public IDialogResult ShowInfoDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, string yesText = "_Yes", string noText = "_No",
        string okText = "_OK", string cancelText = "_Cancel", string checkboxText = "Do this for all items", bool showCheckbox = false)
        => ShowMessageBox(MessageBoxImage.Information, "Information", null, message, buttons, yesText, noText, okText, cancelText, checkboxText, showCheckbox);

    /// <summary>
    /// Unlike the other three, the question dialog takes a title, which defaults to "Question", and
    /// a header; the others pass a fixed title and a null header.
    /// </summary>
    public IDialogResult ShowQuestionDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, string yesText = "_Yes", string noText = "_No",
        string okText = "_OK", string cancelText = "_Cancel", string checkboxText = "Do this for all items", bool showCheckbox = false, string title = null, string header = null)
        => ShowMessageBox(MessageBoxImage.Question, title ?? "Question", header, message, buttons, yesText, noText, okText, cancelText, checkboxText, showCheckbox);

    /// <summary>
    /// Shows the view with the view model as data context in a dialog window; modal dialogs return
    /// their result, others return null and report it through the callback.
    /// </summary>
    public IDialogResult ShowDialog<TView, TViewModel>(IDialogParameters parameters = null, Action<IDialogResult> callback = null, bool isModal = true)
        where TView : Control
        where TViewModel : IDialogAware
    {
        var view = _container.Resolve<TView>();
        var viewModel = _container.Resolve<TViewModel>();
        view.DataContext = viewModel;
        // Owned by the main window when there is one; a null Application.Current leaves the window
        // without an owner.
        var window = new DialogWindow { Content = view, DataContext = viewModel, Owner = Application.Current?.MainWindow };
        IDialogResult result = null;
        // Close requests from the view model go through this listener; when CanCloseDialog is
        // false, the request is ignored and the window stays open.
        DialogUtilities.InitializeListener(viewModel, r =>
        {
            if (!viewModel.CanCloseDialog())
                return;
            result = r;
            window.Result = r;
            window.Close();
        });
        // Closing the window any other way, such as with its close button, leaves result null, so
        // the callback gets ButtonResult.None.
        window.Closed += (_, _) =>
        {
            viewModel.OnDialogClosed();
            callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
        };
        // Called before the window is shown, so the view model already has its parameters when the
        // view appears.
        viewModel.OnDialogOpened(parameters ?? new DialogParameters());
        if (!isModal)
        {
            window.Show();
            // A non-modal window returns at once, and its result is reported only through the
            // callback on Closed.
            return null;
        }
        window.ShowDialog();
        // ShowDialog blocks until the window closes, so by this point result holds the requested
        // result, or stays null if the window was closed another way.
        return result ?? new DialogResult(ButtonResult.None);
    }

    private IDialogResult ShowMessageBox(MessageBoxImage image, string title, string header, string message, MessageBoxButton buttons,
        string yesText, string noText, string okText, string cancelText, string checkboxText, bool showCheckbox)
    {
        // Stays None unless the message box's callback assigns a result.
        IDialogResult result = new DialogResult(ButtonResult.None);
        var parameters = new DialogParameters
        {
            { "Message", message }, { "Title", title }, { "Header", header }, { "Image", image }, { "Buttons", buttons },
            { "YesText", yesText }, { "NoText", noText }, { "OkText", okText }, { "CancelText", cancelText },
            { "CheckboxText", checkboxText }, { "ShowCheckbox", showCheckbox }
        };
        // The message box is modal on the UI thread, whichever thread asks for it.
        MiveLia.Wpf.Utils.DispatcherHelper.Invoke(() => _dialogService.ShowDialog(DialogNames.MessageBoxDialog, parameters, r => result = r));
        return result;
    }
}
