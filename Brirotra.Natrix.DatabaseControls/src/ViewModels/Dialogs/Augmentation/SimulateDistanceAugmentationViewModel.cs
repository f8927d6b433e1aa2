/*
 * Adds a distance range, a room effect and a copy count to the shared augmentation dialog. Its
 * ValidateAll checks these before the base's file check, so one accept reports every problem at
 * once. The config sends them as one distance-simulation step with distances spread evenly over
 * the ticked files, and the folder name records only the start time.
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
    /// Makes copies of the input files as if recorded from distances evenly spread between the
    /// minimum and the maximum.
    /// </summary>
    public class SimulateDistanceAugmentationViewModel : AugmentationTechniqueViewModelBase
    {
        private double _minDistance = 1;
        private double _maxDistance = 5;
        private bool _roomEffect;
        private int _numberOfAugmentations = 1;

        public double MinDistance
        {
            get => _minDistance;
            set => SetProperty(ref _minDistance, value);
        }

        public double MaxDistance
        {
            get => _maxDistance;
            set => SetProperty(ref _maxDistance, value);
        }

        public bool RoomEffect
        {
            get => _roomEffect;
            set => SetProperty(ref _roomEffect, value);
        }

        public int NumberOfAugmentations
        {
            get => _numberOfAugmentations;
            set => SetProperty(ref _numberOfAugmentations, value);
        }

        public SimulateDistanceAugmentationViewModel(ISystemDialogService dialogService, IExternalToolsService externalToolsService, IOutputWindowService outputWindowService)
            : base("Simulate Distance", dialogService, externalToolsService, outputWindowService)
        {
        }

        protected override bool ValidateAll()
        {
            RemoveAllErrors(nameof(MaxDistance));
            // For example, 2 and 2 pass because equal bounds are allowed, while 0 and 5 fail, as
            // do 3 and 1; both cases are reported on MaxDistance.
            if (MinDistance <= 0 || MaxDistance < MinDistance)
            {
                AddError(nameof(MaxDistance), "The distances must be above zero, the maximum not below the minimum", false);
            }

            RemoveAllErrors(nameof(NumberOfAugmentations));
            // Zero or negative counts are refused; 1 is the smallest accepted.
            if (NumberOfAugmentations < 1)
            {
                AddError(nameof(NumberOfAugmentations), "Make at least one copy", false);
            }

            // The base clears only the Rows errors and returns false while any non-warning error
            // remains, including the two set above.
            return base.ValidateAll();
        }

        protected override AugmentationConfig GetAugmentationParams(string outputDirectory)
        {
            // The bounds go to the script exactly as entered, and the distribution is always Even.
            return new AugmentationConfig(
                new List<Augmentation> { new Augmentation("distance-simulation", new DistanceSimulationParams(MinDistance, MaxDistance, true, null, RoomEffect, NumberOfAugmentations, DistributionType.Even)) },
                Rows.Where(x => x.Use).Select(x => x.FilePath).ToList(),
                outputDirectory);
        }

        protected override string GetDirectoryName(string outputRootDirectory, DateTime now)
        {
            // Unlike the volume dialog, the name holds no setting values; two runs started in the
            // same second share a name.
            return Path.Combine(outputRootDirectory, $"Augmentation_Simulate_Distance_{now:yyyy-MM-dd}--{now:HH}-{now:mm}-{now:ss}");
        }
    }
}
