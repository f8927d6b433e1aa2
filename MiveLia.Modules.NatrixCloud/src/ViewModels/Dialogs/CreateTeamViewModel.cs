/*
 * Creates a new team through the client API from a name, plan settings, optional limits and a list
 * of invite emails. The client must arrive as the "Client" dialog parameter before Accept is used.
 * On success the dialog closes with OK and returns the created team under "NewTeam". On failure
 * the error is logged and shown, and the dialog stays open.
 */
namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs;

using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;

internal class CreateTeamViewModel : Prism.Mvvm.BindableBase, Prism.Dialogs.IDialogAware
{
    private readonly ISystemDialogService _dialogService;
    private Api.IClientApi _client;

    private string _teamName;
    /// <summary>
    /// Nullable limits: null means no value was entered, and it is passed to the API as is.
    /// </summary>
    private int? _maxConcurrentJobs;
    private int? _monthlyCreditsQuota;
    private DateTime? _expires;
    private int? _maxMemberCount;
    private bool _isCustomPlan;

    public string TeamName { get => this._teamName; set => this.SetProperty(ref this._teamName, value); }
    public bool IsCustomPlan
    {
        get => this._isCustomPlan; set => this.SetProperty(ref this._isCustomPlan, value);
    }
    public int? MaxMemberCount { get => this._maxMemberCount; set => this.SetProperty(ref this._maxMemberCount, value); }
    public int? MaxConcurrentJobs { get => this._maxConcurrentJobs; set => this.SetProperty(ref this._maxConcurrentJobs, value); }
    public int? MonthlyCreditsQuota { get => this._monthlyCreditsQuota; set => this.SetProperty(ref this._monthlyCreditsQuota, value); }
    public DateTime? Expires { get => this._expires; set => this.SetProperty(ref this._expires, value); }
    public ObservableCollection<InviteEmailViewModel> Invites { get; }
    public Prism.Commands.DelegateCommand CancelDialogCommand { get; set; }
    public Prism.Commands.DelegateCommand AcceptDialogCommand { get; set; }

    public CreateTeamViewModel(ISystemDialogService dialogService)
    {
        this.Invites = [];
        this._dialogService = dialogService;
        this.Title = "Create New Team";
        // Placeholder text the user is expected to replace.
        this.TeamName = "My new team name";
        this.Expires = null;
        this.CancelDialogCommand = new Prism.Commands.DelegateCommand(this.OnCancelDialog);
        this.AcceptDialogCommand = new Prism.Commands.DelegateCommand(this.OnAcceptDialog);
    }

    private async void OnAcceptDialog()
    {
        // Any invite row that reports a validation error blocks the whole request, and the dialog
        // stays open without a message.
        if (this.Invites.Any(x => !string.IsNullOrEmpty(x.Error))) { return; }
        try
        {
            var team = await this._client.CreateTeam(
                this.TeamName,
                this.IsCustomPlan,
                this.MaxMemberCount,
                this.MaxConcurrentJobs,
                this.MonthlyCreditsQuota,
                this.Invites.Select(x => x.Email).ToArray(),
                this.Expires);
            var d = new Prism.Dialogs.DialogParameters { { "NewTeam", team } };
            this
                .RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.OK)
                {
                    Parameters = d
                });
        }
        catch (Exception ex)
        {
            // Logged under a fixed "CreateTeam" tag before the message box, so the full exception
            // is kept and not just its message.
            Brirotra.Logger.AppLog.Write("CreateTeam", ex, Brirotra.Logger.Severity.Error);
            this._dialogService.ShowErrorDialog(ex.Message, System.Windows.MessageBoxButton.OK);
        }
    }

    private void OnCancelDialog()
        => this.RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.Cancel));

    public virtual void RaiseRequestClose(Prism.Dialogs.IDialogResult dialogResult)
        => this.RequestClose.Invoke(dialogResult);

    public bool CanCloseDialog() => true;
    public void OnDialogClosed()
    { }
    public void OnDialogOpened(Prism.Dialogs.IDialogParameters parameters)
        => this._client = parameters.GetValue<Api.IClientApi>("Client");

    /// <summary>
    /// Get-only, so it can only be assigned in the constructor.
    /// </summary>
    public string Title { get; }
    public Prism.Dialogs.DialogCloseListener RequestClose { get; }
}
