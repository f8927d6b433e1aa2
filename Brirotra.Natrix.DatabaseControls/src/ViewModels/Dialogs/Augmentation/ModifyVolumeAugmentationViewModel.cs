/*
 * Turns the gain setting into a single modify-volume step over the ticked files, for the shared
 * augmentation run, and names the run folder after the gain and the start time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Shell.Api.Services;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    /// <summary>
    /// Makes louder or quieter copies of the input files by a gain in dB.
    /// </summary>
    public class ModifyVolumeAugmentationViewModel : AugmentationTechniqueViewModelBase
    {
        /// <summary>
        /// The default of -6 dB makes quieter copies.
        /// </summary>
        private double _gainDb = -6;

        public double GainDb
        {
            get => _gainDb;
            set => SetProperty(ref _gainDb, value);
        }

        public ModifyVolumeAugmentationViewModel(ISystemDialogService dialogService, IExternalToolsService externalToolsService, IOutputWindowService outputWindowService)
            : base("Modify Volume", dialogService, externalToolsService, outputWindowService)
        {
        }

        protected override AugmentationConfig GetAugmentationParams(string outputDirectory)
        {
            // Files are taken from the ticked rows only, in row order.
            return new AugmentationConfig(
                new List<Augmentation> { new Augmentation("modify-volume", new ModifyVolumeParams(true, GainDb)) },
                Rows.Where(x => x.Use).Select(x => x.FilePath).ToList(),
                outputDirectory);
        }

        protected override string GetDirectoryName(string outputRootDirectory, DateTime now)
        {
            // With GainDb at -6 the name begins with "Augmentation_Modify_Volume_-6dB_", then the
            // date and the time to the second; the gain is formatted in the current culture, so
            // 1.5 may appear as "1,5".
            return Path.Combine(outputRootDirectory, $"Augmentation_Modify_Volume_{GainDb}dB_{now:yyyy-MM-dd}--{now:HH}-{now:mm}-{now:ss}");
        }
    }
}
