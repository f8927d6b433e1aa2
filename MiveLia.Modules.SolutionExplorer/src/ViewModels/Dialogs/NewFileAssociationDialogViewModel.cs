/*
 * Backs the dialog that adds a file extension to the explorer's file associations. Each edit to
 * Name or Extension runs Validate, which makes the accept command re-query IsValid and enable or
 * disable itself. Accepting checks validity again, takes the system's small icon for the extension
 * and stores the association with the chosen editor through the explorer service. On success the
 * dialog closes with OK, a thrown error is shown while the dialog stays open, and cancel closes it
 * with Cancel.
 */
using MiveLia.Modules.SolutionExplorer.Api;
using static MiveLia.Modules.SolutionExplorer.Api.Services;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows.Input;
using MiveLia.Modules.SolutionExplorer.Services;

namespace MiveLia.Modules.SolutionExplorer.ViewModels.Dialogs;

internal class NewFileAssociationDialogViewModel : BindableBase, IDialogAware
{
    private string _extension;
    private bool _windowsFileAssociation;

    private ISolutionExplorerService _explorerService;
    private ISystemDialogService _dialogService;
    private IEditorConfiguration _selectedEditor;
    private string _name;
    public ICommand CancelDialogCommand { get; }
    public DelegateCommand AcceptDialogCommand { get; }

    public NewFileAssociationDialogViewModel(ISolutionExplorerService explorerService, ISystemDialogService dialogService)
    {
        _explorerService = explorerService;
        _dialogService = dialogService;
        CancelDialogCommand = new DelegateCommand(OnCancelDialog);
        // IsValid serves as the can-execute check, so the accept button stays disabled until a
        // name and a new extension are entered.
        AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, IsValid);
        // The first configured editor is preselected; if there are no editor configurations it
        // stays null.
        SelectedEditor = explorerService.EditorConfigurations.FirstOrDefault();
    }

    public string Extension
    {
        get => _extension;
        set => SetProperty(ref _extension, value, Validate);
    }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value, Validate);
    }

    public bool WindowsFileAssociation
    {
        get => _windowsFileAssociation;
        set => SetProperty(ref _windowsFileAssociation, value);
    }

    public IEditorConfiguration SelectedEditor
    {
        get => _selectedEditor;
        set => SetProperty(ref _selectedEditor, value);
    }

    private void Validate()
    {
        AcceptDialogCommand.RaiseCanExecuteChanged();
    }

    private bool IsValid()
    {
        if(string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Extension))
        {
            return false;
        }

        // Extensions are compared after lowercasing and trimming dots and spaces at both ends, so
        // ".TXT " and "txt" both become "txt" and count as a duplicate of an existing association.
        if (_explorerService.FileAssociations.Any(x=>x.Extension.ToLower().Trim('.',' ') == Extension.ToLower().Trim('.',' ')))    
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The check is repeated because the command can be run without the button, for example from a
    /// key binding.
    /// </summary>
    private void OnAcceptDialog()
    {
        if (!IsValid())
        {
            return;
        }

        // Any exception from the icon lookup or from storing the association is shown to the user,
        // and the dialog stays open for a retry.
        try
        {
            _explorerService.SetFileAssociation(Extension, Name, IconUtilities.ToImageSource(ShellIcon.GetSmallIconFromExtension(Extension)), SelectedEditor);
        }
        catch (Exception ex)
        {
            _dialogService.ShowErrorDialog(ex.Message);
            return;
        }

        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }

    private void OnCancelDialog()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    public virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        RequestClose.Invoke(dialogResult);
    }

    public string Title => "File Association";

    public DialogCloseListener RequestClose { get; }

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
    }
}
