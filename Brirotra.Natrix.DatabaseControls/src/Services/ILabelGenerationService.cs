/*
 * Declares the label-generation contract. CreateConfiguration builds the configuration view model
 * from a dialog service, the project file path, label file names marked invalid and the available
 * label tracks. Both generation methods then take that configuration together with the session
 * infos to label.
 */
using System;
using Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration;
using MiveLia.Shell.Api.Services;
using System.Collections.Generic;

namespace Brirotra.Natrix.DatabaseControls.Services
{
    public interface ILabelGenerationService
    {
        ILabelGenerationConfigurationViewModel CreateConfiguration(
            ISystemDialogService dialogService,
            string localProjectFilePath,
            HashSet<string> invalidLabelFileNames,
            IEnumerable<string> availableLabelTracks);

        void GenerateFromExistingLabelTrack(
            ILabelGenerationConfigurationViewModel configuration,
            IEnumerable<LabelGenerationSessionInfo> sessionInfos);

        /// <summary>
        /// Unlike the existing-track method, this one needs the unit library, the network and
        /// preprocessor layer lists and storage. It reports through four callbacks and returns a
        /// CancellationTokenSource that the caller can use to cancel.
        /// </summary>
        System.Threading.CancellationTokenSource GenerateFromModel(
            ILabelGenerationConfigurationViewModel configuration,
            List<string> _outputLabels,
            IEnumerable<LabelGenerationSessionInfo> sessionInfos,
            Brirotra.Natrix.LayerUIControls.ViewModels.UnitLibraryViewModel externalUnitLibrary,
            Brirotra.Natrix.LayerUIControls.ViewModels.LayerListViewModel network,
            Brirotra.Natrix.LayerUIControls.ViewModels.LayerListViewModel preprocessor,
            Brirotra.Natrix.Storage.IStorage storage,
            Action onProcessingStarted,
            Action OnGenerationDone,
            Action<string> OnMessageReceived,
            Action<string> OnErrorReceived);
    }
}
