/*
 * Edits a cloud team's name and subscription in a dialog. OnDialogOpened reads the client and team
 * from the parameters, copies the team's values into the bound properties, and leaves the
 * subscription fields editable only for system administrators. Accepting sends a rename only when
 * the name changed and a subscription update only when allowed. It then closes with the most
 * recent team returned by the server under "Team". Any exception shows an error dialog and keeps
 * the dialog open.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Shell.Api.Services;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

using System;
using System.Windows;
using System.Windows.Input;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
   internal class TeamPropertiesViewModel : BindableBase, IDialogAware
   {
      private ISystemDialogService _dialogService;
      private IClientApi _client;

      private string _title;
      /// <summary>
      /// Team as loaded. OnAcceptDialog compares the edits against it to decide which server calls
      /// to make.
      /// </summary>
      private CloudTeam _team;

      private string _name;
      public string Name
      {
         get { return _name; }
         set { SetProperty(ref _name, value); }
      }

      private bool _nameReadOnly;
      public bool NameReadOnly
      {
         get { return _nameReadOnly; }
         set { SetProperty(ref _nameReadOnly, value); }
      }

      private bool _subscriptionTypeReadOnly;
      public bool SubscriptionTypeReadOnly
      {
         get { return _subscriptionTypeReadOnly; }
         set { SetProperty(ref _subscriptionTypeReadOnly, value); }
      }

      private int _maxConcurrentJobs;
      public int MaxConcurrentJobs
      {
         get { return _maxConcurrentJobs; }
         set { SetProperty(ref _maxConcurrentJobs, value); }
      }

      private bool _maxConcurrentJobsReadOnly;
      public bool MaxConcurrentJobsReadOnly
      {
         get { return _maxConcurrentJobsReadOnly; }
         set { SetProperty(ref _maxConcurrentJobsReadOnly, value); }
      }

      private int _maxMemberCount;
      public int MaxMemberCount
      {
         get { return _maxMemberCount; }
         set { SetProperty(ref _maxMemberCount, value); }
      }

      private bool _maxMemberCountReadOnly;
      public bool MaxMemberCountReadOnly
      {
         get { return _maxMemberCountReadOnly; }
         set { SetProperty(ref _maxMemberCountReadOnly, value); }
      }

      private bool _expiresReadOnly;
      public bool ExpiresReadOnly
      {
         get { return _expiresReadOnly; }
         set { SetProperty(ref _expiresReadOnly, value); }
      }

      private int _monthlyCreditsQuota;
      public int MonthlyCreditsQuota
      {
         get { return _monthlyCreditsQuota; }
         set { SetProperty(ref _monthlyCreditsQuota, value); }
      }

      private bool _monthlyCreditsQuotaReadOnly;
      public bool MonthlyCreditsQuotaReadOnly
      {
         get { return _monthlyCreditsQuotaReadOnly; }
         set { SetProperty(ref _monthlyCreditsQuotaReadOnly, value); }
      }

      private string _subscriptionType;
      private bool _isCustomPlan;
      /// <summary>
      /// OnDialogOpened writes the backing field directly, so the loaded value is set even for a
      /// paying team whose setter ignores changes.
      /// </summary>
      public bool IsCustomPlan
      {
         get { return _isCustomPlan; }
         set
         {
            // For now we cannot change a paying plan to another type
            if (Paying)
            {
               return;
            }

            SetProperty(ref _isCustomPlan, value);
         }
      }

      private bool _isCustomVisible;
      public bool IsCustomVisible
      {
         get { return _isCustomVisible; }
         set { SetProperty(ref _isCustomVisible, value); }
      }

      /// <summary>
      /// True when the subscription type is a non-empty string. It has no setter, so OnDialogOpened
      /// raises its change notification by hand.
      /// </summary>
      public bool Paying
      {
         get
         {
            return !string.IsNullOrEmpty(_subscriptionType);
         }
      }

      public ICommand CancelDialogCommand { get; }
      public ICommand AcceptDialogCommand { get; }

      public TeamPropertiesViewModel(ISystemDialogService dialogService)
      {
         Title = "Team Properties";
         _dialogService = dialogService;
         CancelDialogCommand = new DelegateCommand(OnCancelDialog);
         AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
      }

      /// <summary>
      /// team starts as the loaded team, and each server call replaces it with the team it returns.
      /// The dialog result therefore carries the latest state, or the unchanged team when nothing
      /// was sent.
      /// </summary>
      private async void OnAcceptDialog()
      {
         try
         {
            var team = _team;
            if (_team.DisplayName != Name)
            {
               team = await _client.SetTeamName(_team.Id, Name);
            }
            // The subscription is sent only when it is editable, and either the team is not paying
            // or the custom flag is unchanged. Example: for a paying team, the IsCustomPlan setter
            // blocks changes, so the flags match and the update proceeds.
            if (!SubscriptionTypeReadOnly && (!Paying || (_team.Subscription.Custom == IsCustomPlan)))
            {
               // The quota is sent only when it differs from the loaded value. Otherwise the
               // overload without a quota is used.
               if (_team.Subscription.MonthlyCreditsQuota != MonthlyCreditsQuota)
               {
                  team = await _client.SetTeamSubscription(_team.Id, IsCustomPlan, MaxMemberCount, MaxConcurrentJobs, MonthlyCreditsQuota);
               }
               else
               {
                  team = await _client.SetTeamSubscription(_team.Id, IsCustomPlan, MaxMemberCount, MaxConcurrentJobs);
               }
            }
            var parameters = new DialogParameters
               {
                  { "Team", team }
               };

            RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = parameters });
         }
         catch (Exception ex)
         {
            _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
         }
      }

      private void OnCancelDialog()
      {
         RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
      }

      public virtual void RaiseRequestClose(IDialogResult dialogResult)
      {
         RequestClose.Invoke(dialogResult);
      }

      // IDialogAware //
      public string Title
      {
         get { return _title; }
         set { SetProperty(ref _title, value); }
      }

      public DialogCloseListener RequestClose { get; }

      public bool CanCloseDialog() => true;

      public void OnDialogClosed()
      {
      }

      /// <summary>
      /// _subscriptionType is set before _isCustomPlan so that Paying is correct before any binding
      /// can call the IsCustomPlan setter. A missing or malformed team throws and is reported
      /// through the error dialog.
      /// </summary>
      public async void OnDialogOpened(IDialogParameters parameters)
      {
         try
         {
            _client = parameters.GetValue<IClientApi>("Client");
            _team = parameters.GetValue<CloudTeam>("Team");
            _subscriptionType = _team.Subscription.SubscriptionType;
            RaisePropertyChanged(nameof(Paying));
            _isCustomPlan = _team.Subscription.Custom;
            RaisePropertyChanged(nameof(IsCustomPlan));
            bool administrator = parameters.GetValue<bool>("IsSystemAdministrator");

            Name = _team.DisplayName;
            MaxConcurrentJobs = _team.Subscription.MaxConcurrentJobs;
            MaxMemberCount = _team.Subscription.MaxUsers;
            MonthlyCreditsQuota = _team.Subscription.MonthlyCreditsQuota;

            // The name is editable for everyone. Custom visibility and the limits, expiry and
            // quota fields depend on the "IsSystemAdministrator" parameter.
            NameReadOnly = false;
            SubscriptionTypeReadOnly = !administrator;
            IsCustomVisible = administrator;
            MaxConcurrentJobsReadOnly = !administrator;
            MaxMemberCountReadOnly = !administrator;
            ExpiresReadOnly = !administrator;
            MonthlyCreditsQuotaReadOnly = !administrator;
         }
         catch (Exception ex)
         {
            _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
         }
      }
   }
}
