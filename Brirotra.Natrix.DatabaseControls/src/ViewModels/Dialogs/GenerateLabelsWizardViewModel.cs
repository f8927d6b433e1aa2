/*
 * Performs label generation inside the dialog's accept. OnDialogOpened keeps the opening
 * parameters and the sessions, and builds the configuration through the generation service. Accept
 * validates that configuration and runs either the existing-track or the model path. A failure
 * reported by the service's error callback or by an exception is shown, and the dialog stays open;
 * success returns empty parameters, because the labels have already been generated.
 */
using System;
using System.Collections.Generic;
using Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration;
using Brirotra.Natrix.DatabaseControls.Services;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.Storage;
using MiveLia.Shell.Api.Services;
using Prism.Dialogs;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Edits the label generation settings for the given "Sessions" and runs the generation on OK;
    /// stays open when a setting is invalid or the run fails.
    /// </summary>
    public class GenerateLabelsWizardViewModel : SimpleDialogViewModelBase
    {
        private readonly ISystemDialogService _dialogService;
        private readonly ILabelGenerationService _labelGenerationService;
        /// <summary>
        /// Replaced on open by the "Sessions" parameter; every generation call works on this list.
        /// </summary>
        private List<LabelGenerationSessionInfo> _sessions = new List<LabelGenerationSessionInfo>();
        /// <summary>
        /// Kept so the model path can read its inputs when OK is pressed rather than when the
        /// dialog opens.
        /// </summary>
        private IDialogParameters _parameters;
        private ILabelGenerationConfigurationViewModel _configuration;

        public ILabelGenerationConfigurationViewModel Configuration
        {
            get => _configuration;
            private set => SetProperty(ref _configuration, value);
        }

        public GenerateLabelsWizardViewModel(ISystemDialogService dialogService, ILabelGenerationService labelGenerationService) : base("Generate Labels")
        {
            _dialogService = dialogService;
            _labelGenerationService = labelGenerationService;
        }

        protected override DialogParameters GetResult()
        {
            // Returning null here keeps the dialog open with the configuration's own validation
            // feedback.
            if (!Configuration.ValidateAll())
            {
                return null;
            }

            // Stays null unless the callback or an exception sets it, and that one check decides
            // whether the run failed.
            string error = null;
            try
            {
                // Any other method goes through the model path.
                if (Configuration.SelectedLabelGenerationMethod == LabelGenerationMethod.FromExistingLabelTrack)
                {
                    _labelGenerationService.GenerateFromExistingLabelTrack(Configuration, _sessions);
                }
                else
                {
                    // The model inputs "OutputLabels", "ExternalUnits", "Network", "Preprocessor"
                    // and "Storage" come from the opening parameters; the last callback stores the
                    // service's error message.
                    _labelGenerationService.GenerateFromModel(Configuration, _parameters.GetValue<List<string>>("OutputLabels"), _sessions, _parameters.GetValue<UnitLibraryViewModel>("ExternalUnits"),
                        _parameters.GetValue<LayerListViewModel>("Network"), _parameters.GetValue<LayerListViewModel>("Preprocessor"), _parameters.GetValue<IStorage>("Storage"), null, null, null, e => error = e);
                }
            }
            catch (Exception e)
            {
                // Thrown errors and reported ones end in the same message.
                error = e.Message;
            }

            if (error != null)
            {
                // The dialog stays open after the error, so the same settings can be changed and
                // run again.
                _dialogService.ShowErrorDialog("Label generation failed. " + error);
                return null;
            }

            // The parameters are empty because the work happens here, not in the caller.
            return new DialogParameters();
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            _parameters = parameters;
            _sessions = parameters.GetValue<List<LabelGenerationSessionInfo>>("Sessions");
            // Each open builds a new configuration from the project file, the taken label file
            // names and the available label tracks.
            Configuration = _labelGenerationService.CreateConfiguration(_dialogService, parameters.GetValue<string>("ProjectFilePath"),
                parameters.GetValue<HashSet<string>>("InvalidLabelFileNames"), parameters.GetValue<IEnumerable<string>>("LabelTracks"));
        }
    }
}
