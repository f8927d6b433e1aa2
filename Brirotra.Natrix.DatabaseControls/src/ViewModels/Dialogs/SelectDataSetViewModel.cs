/*
 * Lists the sets passed in as "Sets" and returns the one the user picked.
 */
using System.Collections.Generic;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Picks the set that the selected sessions move to; it is returned under "Set".
    /// </summary>
    public class SelectDataSetViewModel : SimpleDialogViewModelBase
    {
        private SetViewModel _selectedSet;

        public IReadOnlyList<SetViewModel> Sets { get; private set; }

        public SetViewModel SelectedSet
        {
            get => _selectedSet;
            set => SetProperty(ref _selectedSet, value);
        }

        public SelectDataSetViewModel() : base("Move Sessions to Set")
        {
        }

        /// <summary>
        /// With no set picked this returns null, which keeps the dialog open on OK.
        /// </summary>
        protected override DialogParameters GetResult() =>
            SelectedSet == null ? null : new DialogParameters { { "Set", SelectedSet } };

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Sets = parameters.GetValue<IReadOnlyList<SetViewModel>>("Sets");
            RaisePropertyChanged(nameof(Sets));
        }
    }
}
