/*
 * Collects invite emails for an existing team and sends them through the client API, but only when
 * the total stays within the subscription's user limit. The caller passes the client and the team
 * as dialog parameters when the dialog opens, and both must be set before Accept is used.
 * Accepting closes the dialog with OK and returns the updated team and the invited addresses. A
 * failed call leaves the dialog open and shows the error.
 */
namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs;

using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;

internal class AddTeamMemberViewModel : Prism.Mvvm.BindableBase, Prism.Dialogs.IDialogAware
{
    private readonly ISystemDialogService _dialogService;
    private Api.IClientApi _client;
    private Api.CloudTeam _team;
    private string _title;

    public Prism.Commands.DelegateCommand
        CancelDialogCommand
    { get; set; }

    public Prism.Commands.DelegateCommand
        AcceptDialogCommand
    { get; set; }

    /// <summary>
    /// Rows bound to the dialog's email inputs. Only rows that report a valid email are invited.
    /// </summary>
    public ObservableCollection<InviteEmailViewModel> Invites { get; }

    public AddTeamMemberViewModel(ISystemDialogService dialogService)
    {
        this.Title = "Add Team Member";
        this.Invites = [];
        this._dialogService = dialogService;
        this.CancelDialogCommand = new Prism.Commands.DelegateCommand(this.OnCancelDialog);
        this.AcceptDialogCommand = new Prism.Commands.DelegateCommand(this.OnAcceptDialog);
    }

    private async void OnAcceptDialog()
    {
        try
        {
            // Invalid or incomplete rows are dropped silently rather than blocking the accept. The
            // limit check therefore counts only the addresses actually sent.
            var invited = this.Invites
                .Where(x => x.IsValidEmail)
                .Select(x => x.Email)
                .ToArray();
            // With no valid address nothing happens and the dialog stays open.
            if (invited.Any())
            {
                // Example: 3 members plus 2 invites against a limit of 4 gives 5 > 4, so the
                // warning shows. 3 members plus 1 invite equals 4 and passes.
                if (this._team.Subscription.MemberCount + invited.Length
                    > this._team.Subscription.MaxUsers)
                {
                    var rt = this._dialogService.ShowWarningDialog(
                        $"Your subscription doesn't allow for more than {this._team.Subscription.MaxUsers} team members.",
                        System.Windows.MessageBoxButton.OK
                    );
                    // Pressing OK on the warning ends the accept without sending any invites.
                    if (rt.Result == Prism.Dialogs.ButtonResult.OK)
                    {
                        return;
                    }
                }
                // The team returned by the API is handed back to the caller under "Team", together
                // with the addresses that were sent.
                var tm = await this._client.AddTeamInvites(this._team.Id, invited);
                var d = new Prism.Dialogs.DialogParameters
                {
                    { "Team", tm },
                    { "Invited", invited },
                };
                this
                    .RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.OK)
                    {
                        Parameters = d
                    });
            }
        }
        catch (Exception ex)
        {
            this._dialogService.ShowErrorDialog(
                ex.Message,
                System.Windows.MessageBoxButton.OK
            );
        }
    }

    private void OnCancelDialog()
        => this.RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.Cancel));

    public virtual void RaiseRequestClose(Prism.Dialogs.IDialogResult dialogResult)
        => this.RequestClose.Invoke(dialogResult);

    public string Title { get => this._title; set => this.SetProperty(ref this._title, value); }
    public Prism.Dialogs.DialogCloseListener RequestClose { get; }
    public bool CanCloseDialog() => true;
    public void OnDialogClosed()
    { }
    /// <summary>
    /// Both values are read by name. If reading them fails, the error is shown and the fields stay
    /// unset.
    /// </summary>
    public async void OnDialogOpened(Prism.Dialogs.IDialogParameters parameters)
    {
        try
        {
            this._client = parameters.GetValue<Api.IClientApi>("Client");
            this._team = parameters.GetValue<Api.CloudTeam>("Team");
        }
        catch (Exception ex)
        {
            this._dialogService.ShowErrorDialog(
                ex.Message,
                System.Windows.MessageBoxButton.OK
            );
        }
    }
}
