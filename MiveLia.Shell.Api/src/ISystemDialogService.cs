/*
 * Declares a service for file and folder pickers and Prism-based dialogs. The pickers return
 * chosen paths as strings. The four message dialogs share the same button-label and checkbox
 * parameters, and the question dialog also takes a title and header.
 */
using Prism.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace MiveLia.Shell.Api.Services;

public interface ISystemDialogService
{
    /// <summary>
    /// Only this picker takes a title, and both of its parameters are optional.
    /// </summary>
    string ShowOpenDirectoryBrowserDialog(string initialDirectory = null,string title = null);
    /// <summary>
    /// This is the only picker that returns an array, for selecting several files.
    /// </summary>
    string[] ShowOpenFilesBrowserDialog(string filter, string initialDirectory = null);
    string ShowOpenFileBrowserDialog(string filter, string initialDirectory = null);
    /// <summary>
    /// defaultFileName supplies the suggested save name and defaults to null.
    /// </summary>
    string ShowSaveFileBrowserDialog(string filter, string initialDirectory = null, string defaultFileName = null);
    /// <summary>
    /// Unlike ShowDialog, parameters and callback have no defaults here, so callers must pass both.
    /// </summary>
    void Show(string name, IDialogParameters parameters, System.Action<IDialogResult> callback);
    void ShowDialog(string name, IDialogParameters parameters = null, System.Action<IDialogResult> callback = null);
    /// <summary>
    /// Returns a Prism IDialogResult directly. The checkbox parameters default to hidden.
    /// </summary>
    IDialogResult ShowErrorDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, 
        string yesText = "_Yes", string noText = "_No", string okText = "_OK", string cancelText = "_Cancel", 
        string checkboxText = "Do this for all items", bool showCheckbox = false);
    IDialogResult ShowWarningDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, 
        string yesText = "_Yes", string noText = "_No", string okText = "_OK", string cancelText = "_Cancel", 
        string checkboxText = "Do this for all items", bool showCheckbox = false);
    IDialogResult ShowInfoDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, 
        string yesText = "_Yes", string noText = "_No", string okText = "_OK", string cancelText = "_Cancel", 
        string checkboxText = "Do this for all items", bool showCheckbox = false);
    IDialogResult ShowQuestionDialog(string message, MessageBoxButton buttons = MessageBoxButton.OK, 
        string yesText = "_Yes", string noText = "_No", string okText = "_OK", string cancelText = "_Cancel", 
        string checkboxText = "Do this for all items", bool showCheckbox = false, string title = null, string header = null);
    /// <summary>
    /// TView must be a WPF Control and TViewModel a Prism IDialogAware. isModal defaults to true.
    /// </summary>
    IDialogResult ShowDialog<TView, TViewModel>(IDialogParameters parameters = null, System.Action<IDialogResult> callback = null, bool isModal = true)
        where TView : Control
        where TViewModel : IDialogAware;
}
