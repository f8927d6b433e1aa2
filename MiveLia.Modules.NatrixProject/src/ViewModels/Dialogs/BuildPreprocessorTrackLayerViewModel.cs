/*
 * Represents one layer's row in the preprocessor-track dialog: the wrapped UnitLayerViewModel, a
 * bindable checked flag that the parent dialog rewrites to keep checked rows a leading run, and
 * optional help text whose presence HasHelpText reports.
 */
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    public class BuildPreprocessorTrackLayerViewModel : BindableBase
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        public UnitLayerViewModel UnitLayerViewModel { get; }

        public string HelpText { get; }

        public bool HasHelpText => !string.IsNullOrEmpty(HelpText);

        public BuildPreprocessorTrackLayerViewModel(UnitLayerViewModel unitLayerViewModel, bool isChecked, string helpText)
        {
            UnitLayerViewModel = unitLayerViewModel;
            IsChecked = isChecked;
            HelpText = helpText;
        }
    }
}
