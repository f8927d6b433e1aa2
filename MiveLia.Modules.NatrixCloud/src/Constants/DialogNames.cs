/*
 * Holds the string keys that identify the module's dialogs, one constant per dialog, each made of
 * a shared module path prefix followed by the dialog's own name.
 */
namespace MiveLia.Modules.NatrixCloud.Constants
{
    /// <summary>
    /// Each value ends with its constant's own name after the shared prefix, so a new dialog should
    /// get one constant in that same form to keep keys unique.
    /// </summary>
    internal static class DialogNames
    {
        public const string AddTeamMemberDialog = "MiveLia/Modules/NatrixCloud/Dialogs/AddTeamMemberDialog";
        public const string CloudLoginDialog = "MiveLia/Modules/NatrixCloud/Dialogs/CloudLoginDialog";
        public const string CloudPropertiesDialog = "MiveLia/Modules/NatrixCloud/Dialogs/CloudPropertiesDialog";
        public const string CreateTeamDialog = "MiveLia/Modules/NatrixCloud/Dialogs/CreateTeamDialog";
        public const string CreateUserDialog = "MiveLia/Modules/NatrixCloud/Dialogs/CreateUserDialog";
        public const string DownloadModelDialog = "MiveLia/Modules/NatrixCloud/Dialogs/DownloadModelDialog";
        public const string DownloadProjectDialog = "MiveLia/Modules/NatrixCloud/Dialogs/DownloadProjectDialog";
        public const string EditJobDetailsDialog = "MiveLia/Modules/NatrixCloud/Dialogs/EditJobDetailsDialog";
        public const string ImpersonateUserDialog = "MiveLia/Modules/NatrixCloud/Dialogs/ImpersonateUserDialog";
        public const string SelectAdminUserDialog = "MiveLia/Modules/NatrixCloud/Dialogs/SelectAdminUserDialog";
        public const string StartTrainingDialog = "MiveLia/Modules/NatrixCloud/Dialogs/StartTrainingDialog";
        public const string TeamPropertiesDialog = "MiveLia/Modules/NatrixCloud/Dialogs/TeamPropertiesDialog";
    }
}
