/*
 * Edits a column name seeded from "Name" and checks it on accept against
 * "InvalidCustomColumnNames", returning the trimmed result. A refused name shows an error and
 * yields a null result instead of parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiveLia.Shell.Api.Services;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Renames a custom column; the new name is returned under "NewColumnName".
    /// </summary>
    public class EditCustomColumnNameViewModel : SimpleDialogViewModelBase
    {
        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Starts empty, so the duplicate check works even if no set is passed.
        /// </summary>
        private HashSet<string> _invalidNames = new HashSet<string>();
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public EditCustomColumnNameViewModel(ISystemDialogService dialogService) : base("Rename Custom Column")
        {
            _dialogService = dialogService;
        }

        /// <summary>
        /// The name is trimmed; an empty name or one already used (ignoring case) is refused.
        /// </summary>
        protected override DialogParameters GetResult()
        {
            // Surrounding spaces are dropped before any check, so "  Speed " is checked and
            // returned as "Speed".
            var name = Name?.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                _dialogService.ShowErrorDialog("Please supply a valid name and try again.");
                return null;
            }

            // The comparison ignores case, so "speed" is refused when the set holds "Speed"; the
            // set's own comparer is not used.
            if (_invalidNames.Any(x => string.Equals(x, name, StringComparison.InvariantCultureIgnoreCase)))
            {
                _dialogService.ShowErrorDialog("This name is already used.");
                return null;
            }

            return new DialogParameters { { "NewColumnName", name } };
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Name = parameters.GetValue<string>("Name");
            // A null set is replaced by an empty one, which leaves only the emptiness check.
            _invalidNames = parameters.GetValue<HashSet<string>>("InvalidCustomColumnNames") ?? new HashSet<string>();
        }
    }
}
