/*
 * Serves as a preferences panel that lists the cloud connections held by the cloud service and
 * exposes commands to add, edit and delete them. Adding opens a properties dialog through the
 * system dialog service. On OK with a non-blank display name, it passes the entered name, user and
 * server to the service. Deleting asks for confirmation before removing a connection, and editing
 * hands off to the connection's own dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Settings;

public class CloudPreferencesViewModel : BindableBase, IPreferencesPanel
{
    private readonly ISystemDialogService _dialogService;
    private readonly ICloudService _cloudService;

    public string Title { get; }

    public ImageSource Icon { get; }

    public string Key => "NatrixCloud:Cloud";

    /// <summary>
    /// Returns the service's collection on each access rather than holding a separate list.
    /// </summary>
    public IEnumerable<ICloudConfig> Clouds => _cloudService.Clouds;

    public ICommand AddNewCloudCommand { get; }
    public ICommand EditCloudCommand { get; }
    public ICommand DeleteCloudCommand { get; }

    public CloudPreferencesViewModel(ISystemDialogService dialogService, ICloudService cloudService)
    {
        _dialogService = dialogService;
        _cloudService = cloudService;

        Title = "Cloud";
        Icon = Wpf.Utils.Images.FromResource("IconsExtra/Cloud_64x.png", "MiveLia.Wpf");

        // Edit and delete receive the ICloudConfig passed as the command parameter.
        EditCloudCommand = new DelegateCommand<ICloudConfig>(EditCloudConnection);
        DeleteCloudCommand = new DelegateCommand<ICloudConfig>(DeleteCloudConnection);

        AddNewCloudCommand = new DelegateCommand(ShowAddNewCloudDialog);
    }

    private void ShowAddNewCloudDialog()
    {
        // Starts the dialog with empty parameters; the callback reads the entered values only when
        // the result is OK.
        _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/CloudPropertiesDialog", new DialogParameters(), result =>
        {
            if (result.Result == ButtonResult.OK)
            {
                var user = result.Parameters.GetValue<string>("UserName");
                var name = result.Parameters.GetValue<string>("DisplayName");
                var server = result.Parameters.GetValue<string>("Server")!;

                // A null, empty or whitespace display name silently cancels the add; user name and
                // server are not checked here.
                if (string.IsNullOrWhiteSpace(name))
                    return;

                _cloudService.AddInstance(name, user!, server);
            }
        });
    }

    private void DeleteCloudConnection(ICloudConfig obj)
    {
        try
        {
            var result = _dialogService.ShowQuestionDialog($"Are you sure you want to delete cloud connection '{obj.DisplayName}'?", MessageBoxButton.OKCancel, "_Yes", "_No", "_Delete", "_Cancel", "Do this for all items", false, null, "Delete cloud connection");
            // Any result other than OK leaves the connection in place.
            if (result.Result != ButtonResult.OK)
                return;
            _cloudService.Remove(obj);
        }
        catch (Exception ex)
        {
            // Exceptions from the dialog or from removal are shown by message instead of
            // propagating out of the command.
            _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
    }

    private void EditCloudConnection(ICloudConfig obj)
    {
        try
        {
            // The connection shows its own properties dialog; exceptions from it are reported the
            // same way as for delete.
            obj.ShowPropertiesDialog();
        }
        catch (Exception ex)
        {
            _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
    }
}
