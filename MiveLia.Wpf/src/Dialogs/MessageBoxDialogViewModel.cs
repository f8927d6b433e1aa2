/*
 * Exposes a message box to the Prism dialog service as bindable state. The dialog service passes
 * the dialog parameters to OnDialogOpened, which copies them into properties and works out which
 * buttons to show from a single MessageBoxButton value. The view binds to these properties. A
 * button runs CloseCommand with its name, and Close turns that name into the dialog result, adding
 * the checkbox state under "CheckboxChecked".
 */
using System.Windows;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Wpf.Dialogs;

/// <summary>
/// A message box shown as a Prism dialog. Parameters: Message, Title, Header, Buttons
/// (MessageBoxButton), Image (MessageBoxImage), YesText, NoText, OkText, CancelText, CheckboxText,
/// ShowCheckbox. The result carries the button and "CheckboxChecked".
/// </summary>
public class MessageBoxDialogViewModel : BindableBase, IDialogAware
{
    /// <summary>
    /// Backing fields for the two properties that raise change notification from their setters, the
    /// title and the two-way checkbox state.
    /// </summary>
    private string _title;
    private bool _isChecked;

    public string Title { get => _title; set => SetProperty(ref _title, value); }
    public string Header { get; private set; }
    public string Message { get; private set; }
    public MessageBoxImage Image { get; private set; }
    public string YesText { get; private set; }
    public string NoText { get; private set; }
    public string OkText { get; private set; }
    public string CancelText { get; private set; }
    public string CheckboxText { get; private set; }
    public bool ShowCheckbox { get; private set; }
    public bool ShowYes { get; private set; }
    public bool ShowNo { get; private set; }
    public bool ShowOk { get; private set; }
    public bool ShowCancel { get; private set; }
    /// <summary>
    /// Close reads this value, so the checkbox state at the moment a button is pressed is what the
    /// result carries.
    /// </summary>
    public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

    public DelegateCommand<string> CloseCommand { get; }

    public DialogCloseListener RequestClose { get; }

    public MessageBoxDialogViewModel()
    {
        CloseCommand = new DelegateCommand<string>(Close);
    }

    private void Close(string button)
    {
        // The command parameter must name a ButtonResult member, such as "Yes" or "OK". Enum.Parse
        // is case-sensitive here and throws for any other text.
        var result = new DialogResult(Enum.Parse<ButtonResult>(button));
        result.Parameters.Add("CheckboxChecked", IsChecked);
        RequestClose.Invoke(result);
    }

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        Message = parameters.GetValue<string>("Message");
        Title = parameters.GetValue<string>("Title");
        Header = parameters.GetValue<string>("Header");
        Image = parameters.GetValue<MessageBoxImage>("Image");
        YesText = parameters.GetValue<string>("YesText");
        NoText = parameters.GetValue<string>("NoText");
        OkText = parameters.GetValue<string>("OkText");
        CancelText = parameters.GetValue<string>("CancelText");
        CheckboxText = parameters.GetValue<string>("CheckboxText");
        ShowCheckbox = parameters.GetValue<bool>("ShowCheckbox");
        var buttons = parameters.GetValue<MessageBoxButton>("Buttons");
        // Yes and No always appear together. For YesNoCancel this line shows both, and the Cancel
        // line below adds Cancel.
        ShowYes = ShowNo = buttons is MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel;
        // For OK only this button shows, because none of the other three tests match it.
        ShowOk = buttons is MessageBoxButton.OK or MessageBoxButton.OKCancel;
        ShowCancel = buttons is MessageBoxButton.OKCancel or MessageBoxButton.YesNoCancel;
        // Most properties above have private setters that raise no notification. An empty property
        // name tells WPF bindings that every property changed, so the view picks up all the new
        // values at once.
        RaisePropertyChanged(string.Empty);
    }
}
