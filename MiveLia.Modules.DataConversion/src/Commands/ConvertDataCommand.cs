/*
 * Opens the data conversion dialog through the shell's dialog service, passing empty source and
 * destination directories. The command can always execute, and any exception thrown while
 * resolving the service or showing the dialog is swallowed.
 */
using Prism.Common;
using Prism.Dialogs;
using Prism.Ioc;
using MiveLia.Modules.DataConversion.Constants;
using MiveLia.Shell.Api.Services;
using System.Windows.Input;

namespace MiveLia.Modules.DataConversion.Commands;

class ConvertDataCommand : ICommand
{
    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter)
    {
        return true;
    }

    public void Execute(object? parameter)
    {
        try
        {
            var dialogService = ContainerLocator.Container.Resolve<ISystemDialogService>();
            var p = new DialogParameters();
            p.Add("SourceDirectory", "");
            p.Add("DestinationDirectory", "");
            dialogService.ShowDialog(DialogNames.ConvertDataDialog, p);
        }
        catch
        {
        }
    }
}
