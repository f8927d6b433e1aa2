/*
 * Binds one user's login, fixed when it is built, and last login time, which Update refreshes with
 * change notification.
 */
using MiveLia.Modules.NatrixCloud.Api;
using Prism.Mvvm;
using System;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    internal class UserViewModel : BindableBase
    {
        private DateTime? _lastLoginUtc;

        public string Login { get; }
        

        public DateTime? LastLoginUtc
        {
            get => _lastLoginUtc;
            set => SetProperty(ref _lastLoginUtc, value);
        }

        public UserViewModel(CloudUser model)
        {
            Login = model.Login;
            LastLoginUtc = model.LastLoginUtc;
        }

        /// <summary>
        /// Only LastLoginUtc is copied; the login is not compared, so callers must pass the same
        /// user.
        /// </summary>
        public void Update(CloudUser updated)
        {
            LastLoginUtc = updated.LastLoginUtc;
        }
    }
}
