/*
 * Holds one invitation address and reports whether it is valid through IDataErrorInfo, so a
 * binding can show the message. Setting Email reruns Validate, which rebuilds _errors and the
 * validity flag, and the indexer and Error read _errors.
 */
using Prism.Mvvm;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{

    class InviteEmailViewModel : BindableBase, IDataErrorInfo
    {
        string _email;
        readonly Dictionary<string, string> _errors;

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value, Validate); }
        }

        bool isValidEmail;
        public bool IsValidEmail
        {
            get { return isValidEmail; }
            set { SetProperty(ref isValidEmail, value); }
        }
        public InviteEmailViewModel()
        {
            _errors = new Dictionary<string, string>();
        }

        /// <summary>
        /// Sets the field directly and validates once. A null email makes Regex.IsMatch throw.
        /// </summary>
        public InviteEmailViewModel(string email) : this()
        {
            _email = email;
            Validate();
        }

        /// <summary>
        /// Writes the isValidEmail field, not the property, so this step raises no PropertyChanged
        /// for IsValidEmail.
        /// </summary>
        void Validate()
        {
            _errors.Clear();

            // http://emailregex.com/
            isValidEmail = Regex.IsMatch(_email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);

            if (!isValidEmail || string.IsNullOrWhiteSpace(_email))
            {
                _errors.Add(nameof(Email), "Please specify a valid email address.");
            }
        }

        #region IDataErrorInfo

        public string this[string columnName]
        {
            get
            {
                // Returns null for a column with no error, which a binding reads as valid.
                _errors.TryGetValue(columnName, out string result);
                return result;
            }
        }

        public string Error => string.Join(" ", _errors.Values);
        #endregion

    }
}
