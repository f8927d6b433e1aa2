/*
 * Lets the user choose an augmentation technique and passes the choice back under "Technique".
 */
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Picks the augmentation technique; returns it under "Technique".
    /// </summary>
    public class DataAugmentationWizardViewModel : SimpleDialogViewModelBase
    {
        private AugmentationTechnique _technique;

        public AugmentationTechnique Technique
        {
            get => _technique;
            set => SetProperty(ref _technique, value);
        }

        public DataAugmentationWizardViewModel() : base("Data Augmentation")
        {
        }

        protected override DialogParameters GetResult()
        {
            // Technique is returned without any check, so its default value goes back if nothing
            // was chosen.
            return new DialogParameters { { "Technique", Technique } };
        }

        /// <summary>
        /// This dialog ignores its opening parameters.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}
