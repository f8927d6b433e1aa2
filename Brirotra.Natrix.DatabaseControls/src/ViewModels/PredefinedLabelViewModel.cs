/*
 * Holds one predefined label name and raises change notification whenever the name actually
 * changes.
 */
using Prism.Commands;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    public class PredefinedLabelViewModel : BindableBase
    {
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
    }
}
