/*
 * Shows the custom columns passed in under "Columns" and returns the one picked, so the caller can
 * delete it.
 */
using System.Collections.Generic;
using Brirotra.Natrix.Project;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Picks the custom column to delete; it is returned under "Column".
    /// </summary>
    public class DeleteCustomColumnViewModel : SimpleDialogViewModelBase
    {
        private CustomColumn _selectedColumn;

        public IReadOnlyList<CustomColumn> Columns { get; private set; }

        public CustomColumn SelectedColumn
        {
            get => _selectedColumn;
            set => SetProperty(ref _selectedColumn, value);
        }

        public DeleteCustomColumnViewModel() : base("Delete Custom Column")
        {
        }

        /// <summary>
        /// With no column picked, the result is null rather than parameters, so "Column" is present
        /// only when a choice was made.
        /// </summary>
        protected override DialogParameters GetResult() =>
            SelectedColumn == null ? null : new DialogParameters { { "Column", SelectedColumn } };

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // The list is replaced on every open, and the change is raised so the view rebinds.
            Columns = parameters.GetValue<IReadOnlyList<CustomColumn>>("Columns");
            RaisePropertyChanged(nameof(Columns));
        }
    }
}
