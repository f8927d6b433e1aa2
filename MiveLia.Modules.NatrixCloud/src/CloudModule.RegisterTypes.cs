/*
 * Registers the cloud service as one shared instance and the module's twelve dialogs, each paired
 * with its view model under a constant from DialogNames. Prism's dialog service can then show a
 * dialog by that name.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.Constants;
using MiveLia.Modules.NatrixCloud.Services;
using MiveLia.Modules.NatrixCloud.ViewModels.Dialogs;
using MiveLia.Modules.NatrixCloud.Views.Dialogs;
using Prism.Ioc;

namespace MiveLia.Modules.NatrixCloud;

public partial class CloudModule
{
    /// <summary>
    /// Registers the cloud service and every dialog of the module under its name in
    /// <see cref="DialogNames"/>.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // A singleton, so every resolve of ICloudService returns the same CloudService, and
        // whatever it holds is shared by all dialogs and views that take it.
        containerRegistry.RegisterSingleton<ICloudService, CloudService>();
        // A dialog is found only by the name given here, so callers must show it with the same
        // DialogNames constant; changing a constant changes both sides together.
        containerRegistry.RegisterDialog<AddTeamMemberDialog, AddTeamMemberViewModel>(DialogNames.AddTeamMemberDialog);
        containerRegistry.RegisterDialog<CloudLoginDialog, CloudLoginViewModel>(DialogNames.CloudLoginDialog);
        containerRegistry.RegisterDialog<CloudPropertiesDialog, CloudPropertiesViewModel>(DialogNames.CloudPropertiesDialog);
        containerRegistry.RegisterDialog<CreateTeamDialog, CreateTeamViewModel>(DialogNames.CreateTeamDialog);
        containerRegistry.RegisterDialog<CreateUserDialog, CreateUserViewModel>(DialogNames.CreateUserDialog);
        containerRegistry.RegisterDialog<DownloadModelDialog, DownloadModelViewModel>(DialogNames.DownloadModelDialog);
        containerRegistry.RegisterDialog<DownloadProjectDialog, DownloadProjectViewModel>(DialogNames.DownloadProjectDialog);
        containerRegistry.RegisterDialog<EditJobDetailsDialog, EditJobDetailsViewModel>(DialogNames.EditJobDetailsDialog);
        containerRegistry.RegisterDialog<ImpersonateUserDialog, ImpersonateUserViewModel>(DialogNames.ImpersonateUserDialog);
        containerRegistry.RegisterDialog<SelectAdminUserDialog, SelectAdminUserViewModel>(DialogNames.SelectAdminUserDialog);
        containerRegistry.RegisterDialog<StartTrainingDialog, StartTrainingViewModel>(DialogNames.StartTrainingDialog);
        containerRegistry.RegisterDialog<TeamPropertiesDialog, TeamPropertiesViewModel>(DialogNames.TeamPropertiesDialog);
    }
}
