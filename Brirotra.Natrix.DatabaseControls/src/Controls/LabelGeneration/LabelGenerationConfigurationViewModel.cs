/*
 * Holds the settings the label generation wizard edits and checks them before a run. Each property
 * raises change notifications through Prism's SetProperty. The chosen generation method decides
 * which input is required: a source label track for FromExistingLabelTrack, or a model file for
 * ModelAssisted. The output is either an existing track to overwrite or a new track. A new track's
 * file name comes from TargetTrackName and must not be in the set of invalid names given at
 * construction. ValidateAll reports problems through the injected dialog service, one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration
{
    /// <summary>
    /// The settings of one label generation run, edited in the wizard; a new track's file name must
    /// not be one of the invalid label file names.
    /// </summary>
    public class LabelGenerationConfigurationViewModel : BindableBase, ILabelGenerationConfigurationViewModel
    {
        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Entries are compared by exact string with TargetTrackFileName, so they must hold the
        /// trimmed name plus the .label.csv suffix; matching uses whatever comparer the caller's
        /// set was built with.
        /// </summary>
        private readonly HashSet<string> _invalidLabelFileNames;
        private LabelGenerationMethod _selectedLabelGenerationMethod;
        private string _selectedSourceLabelTrack;
        private string _modelFilePath;
        private bool _shouldOverwriteExistingLabelTrack;
        private string _labelTrackToOverwrite;
        /// <summary>
        /// With this default name, the new track's file name is Generated.label.csv.
        /// </summary>
        private string _targetTrackName = "Generated";
        private ConfidenceDisplays _selectedDisplay;
        private double _minLabelLength;
        private double _maxLabelLength;
        private GrowShrinkDirection _selectedGrowShrinkDirection = GrowShrinkDirection.BothDirections;
        private double _threshold = 0.5;
        private TimeSpan _offset;

        public IEnumerable<string> AvailableLabelTracks { get; }

        public LabelGenerationMethod SelectedLabelGenerationMethod
        {
            get => _selectedLabelGenerationMethod;
            set => SetProperty(ref _selectedLabelGenerationMethod, value);
        }

        public string SelectedSourceLabelTrack
        {
            get => _selectedSourceLabelTrack;
            set => SetProperty(ref _selectedSourceLabelTrack, value);
        }

        public string LocalProjectDir { get; }

        public string ModelFilePath
        {
            get => _modelFilePath;
            set => SetProperty(ref _modelFilePath, value);
        }

        public bool ShouldOverwriteExistingLabelTrack
        {
            get => _shouldOverwriteExistingLabelTrack;
            set => SetProperty(ref _shouldOverwriteExistingLabelTrack, value);
        }

        public string LabelTrackToOverwrite
        {
            get => _labelTrackToOverwrite;
            set => SetProperty(ref _labelTrackToOverwrite, value);
        }

        public string TargetTrackName
        {
            get => _targetTrackName;
            // The callback also raises the change for TargetTrackFileName, because that property
            // is computed from this one and has no setter of its own to notify bindings.
            set => SetProperty(ref _targetTrackName, value, () => RaisePropertyChanged(nameof(TargetTrackFileName)));
        }

        /// <summary>
        /// Only the ends of the name are trimmed: "  Run 1 " gives "Run 1.label.csv". A null name
        /// concatenates as empty and gives ".label.csv", but ValidateAll rejects a blank name
        /// before it checks the file name.
        /// </summary>
        public string TargetTrackFileName => TargetTrackName?.Trim() + ".label.csv";

        public ConfidenceDisplays SelectedDisplay
        {
            get => _selectedDisplay;
            set => SetProperty(ref _selectedDisplay, value);
        }

        public double MinLabelLength
        {
            get => _minLabelLength;
            set => SetProperty(ref _minLabelLength, value);
        }

        public double MaxLabelLength
        {
            get => _maxLabelLength;
            set => SetProperty(ref _maxLabelLength, value);
        }

        public GrowShrinkDirection SelectedGrowShrinkDirection
        {
            get => _selectedGrowShrinkDirection;
            set => SetProperty(ref _selectedGrowShrinkDirection, value);
        }

        public double Threshold
        {
            get => _threshold;
            set => SetProperty(ref _threshold, value);
        }

        public TimeSpan Offset
        {
            get => _offset;
            set => SetProperty(ref _offset, value);
        }

        public LabelGenerationConfigurationViewModel(ISystemDialogService dialogService, string localProjectFilePath, HashSet<string> invalidLabelFileNames, IEnumerable<string> availableLabelTracks)
        {
            _dialogService = dialogService;
            // A null set is replaced by an empty one, so ValidateAll can call Contains without a
            // null check.
            _invalidLabelFileNames = invalidLabelFileNames ?? new HashSet<string>();
            // Only the folder part of the project file path is kept.
            LocalProjectDir = Path.GetDirectoryName(localProjectFilePath);
            AvailableLabelTracks = availableLabelTracks;
        }

        /// <summary>
        /// Shows the first problem found and returns false; a zero length limit means no limit.
        /// </summary>
        public bool ValidateAll()
        {
            // The checks form one else-if chain, so only the first rule that fails is reported,
            // even when several are broken.
            string error = null;
            if (SelectedLabelGenerationMethod == LabelGenerationMethod.FromExistingLabelTrack && string.IsNullOrWhiteSpace(SelectedSourceLabelTrack))
            {
                error = "Choose the label track to generate from.";
            }
            else if (SelectedLabelGenerationMethod == LabelGenerationMethod.ModelAssisted && string.IsNullOrWhiteSpace(ModelFilePath))
            {
                error = "Choose the model file.";
            }
            else if (ShouldOverwriteExistingLabelTrack ? string.IsNullOrWhiteSpace(LabelTrackToOverwrite) : string.IsNullOrWhiteSpace(TargetTrackName))
            {
                error = "Name the label track to write.";
            }
            else if (!ShouldOverwriteExistingLabelTrack && _invalidLabelFileNames.Contains(TargetTrackFileName))
            {
                error = "A label file named " + TargetTrackFileName + " already exists.";
            }
            else if (MinLabelLength < 0 || MaxLabelLength < 0 || (MaxLabelLength > 0 && MinLabelLength > MaxLabelLength))
            {
                error = "The minimum label length must not exceed the maximum.";
            }

            if (error != null)
            {
                _dialogService.ShowErrorDialog(error);
            }

            // Returns true only when no rule failed, which is also exactly when no dialog was
            // shown.
            return error == null;
        }
    }
}
