/*
 * Offers the custom columns passed in as "Columns", takes the value as free text and returns it
 * typed as a number or as a string.
 */
using System.Collections.Generic;
using System.Globalization;
using Brirotra.Natrix.Project;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Picks a custom column and the value the selected sessions get in it; returns "Column" and
    /// "Value" (a number when the text reads as one, else the text).
    /// </summary>
    public class SetCustomColumnValueViewModel : SimpleDialogViewModelBase
    {
        private CustomColumn _selectedColumn;
        private string _value;

        public IReadOnlyList<CustomColumn> Columns { get; private set; }

        public CustomColumn SelectedColumn
        {
            get => _selectedColumn;
            set => SetProperty(ref _selectedColumn, value);
        }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public SetCustomColumnValueViewModel() : base("Set Custom Column Value")
        {
        }

        protected override DialogParameters GetResult()
        {
            // With no column picked this returns null, so OK leaves the dialog open.
            if (SelectedColumn == null)
            {
                return null;
            }

            // Parsing uses the invariant culture, so "2.5" and "1e3" become the numbers 2.5 and
            // 1000, while "2,5", an empty box or any other text is kept as a string value.
            var value = double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? new CustomColumnValue { ValueType = CustomColumnValueType.Numeric, Value = number }
                : new CustomColumnValue { ValueType = CustomColumnValueType.String, Value = Value };
            return new DialogParameters { { "Column", SelectedColumn }, { "Value", value } };
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Columns = parameters.GetValue<IReadOnlyList<CustomColumn>>("Columns");
            RaisePropertyChanged(nameof(Columns));
        }
    }
}
