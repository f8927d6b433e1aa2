/*
 * Wraps a CloudTeam for data binding, copying the team's own fields and its Subscription's fields
 * into properties that raise change notifications. Update can be called again with newer data for
 * the same team. Because SetProperty raises a notification only when a value changes, refreshing
 * with unchanged data updates nothing in the view. Id is not stored but read from Model, so Model
 * must be set before it is used.
 */
using MiveLia.Modules.NatrixCloud.Api;
using Prism.Mvvm;
using System;
using System.Linq;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    internal class TeamViewModel : BindableBase, ITeamViewModel
    {
        private string _name;
        private int _creditsAvailable;
        private int _monthlyCreditsQuota;
        private string _subscriptionType;
        private int _maxConcurrentJobs;
        private int _maxTeamMembers;
        private CloudTeam _model;
        private DateTime _createdUtc;
        private DateTime _lastActivityUtc;
        private CloudModelsSummary _modelsSummary;
        private long _totalBlobSize;
        private int _userCount;
        private bool _custom;



        public CloudTeam Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }



        /// <summary>
        /// Reads through Model, so with the parameterless constructor it can't be used until Update
        /// or the Model setter assigns a team.
        /// </summary>
        public Guid Id => Model.Id;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string SubscriptionType
        {
            get => _subscriptionType;
            set => SetProperty(ref _subscriptionType, value);
        }

        public int CreditsAvailable
        {
            get => _creditsAvailable;
            set => SetProperty(ref _creditsAvailable, value);
        }

        public int MonthlyCreditsQuota
        {
            get => _monthlyCreditsQuota;
            set => SetProperty(ref _monthlyCreditsQuota, value);
        }

        public int MaxConcurrentJobs
        {
            get => _maxConcurrentJobs;
            set => SetProperty(ref _maxConcurrentJobs, value);
        }

        public int MaxTeamMembers
        {
            get => _maxTeamMembers;
            set => SetProperty(ref _maxTeamMembers, value);
        }

        public DateTime CreatedUtc
        {
            get => _createdUtc;
            set => SetProperty(ref _createdUtc, value);
        }

        public DateTime LastActivityUtc
        {
            get => _lastActivityUtc;
            set => SetProperty(ref _lastActivityUtc, value);
        }

        public CloudModelsSummary ModelsSummary
        {
            get => _modelsSummary;
            set => SetProperty(ref _modelsSummary, value);
        }

        public long TotalBlobSize
        {
            get => _totalBlobSize;
            set => SetProperty(ref _totalBlobSize, value);
        }

        public int UserCount
        {
            get => _userCount;
            set => SetProperty(ref _userCount, value);
        }

        public bool Custom
        {
            get => _custom;
            // Private setter: only Update changes it, from the subscription's Custom flag.
            private set => SetProperty(ref _custom, value);
        }

        /// <summary>
        /// Leaves every property at its default and Model null.
        /// </summary>
        public TeamViewModel()
        {

        }


        public TeamViewModel(CloudTeam team)
        {
            Model = team;
            Update(team);
        }

        public void Update(CloudTeam team)
        {
            Model = team;

            // Every line below reads team.Subscription, so Update requires a team with a
            // subscription.
            Name = team.DisplayName;
            SubscriptionType = team.Subscription.SubscriptionType;
            // Available credits are the sum of Credits over all CreditUsage entries. Example:
            // entries of 30 and 20 give 50; an empty list gives 0.
            CreditsAvailable = team.Subscription.CreditUsage.Sum(x => x.Credits);
            MonthlyCreditsQuota = team.Subscription.MonthlyCreditsQuota;
            MaxConcurrentJobs = team.Subscription.MaxConcurrentJobs;
            MaxTeamMembers = team.Subscription.MaxUsers;
            CreatedUtc = team.CreatedUtc;
            ModelsSummary = team.Subscription.Models;
            // Last activity is taken from the team's UpdatedUtc.
            LastActivityUtc = team.UpdatedUtc;
            // The member count and total storage come from the subscription, not from the team
            // itself.
            UserCount = team.Subscription.MemberCount;
            TotalBlobSize = team.Subscription.TotalStorage;
            Custom = team.Subscription.Custom;
        }
    }
}
