/*
 * Backs the redistribution dialog. The caller passes one RedistributeTargetViewModel per set,
 * together with the current measure and scope. The user edits each share directly or through a
 * preset, and OK returns the shares keyed by set name. A preset overwrites only the train,
 * validation and test shares, and every other target keeps its value.
 */
using System.Collections.Generic;
using System.Linq;
using Brirotra.Natrix.Project;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// The share one set should get when the sessions are redistributed.
    /// </summary>
    public class RedistributeTargetViewModel : BindableBase
    {
        private double _targetSize;

        public string Name { get; }

        public double TargetSize
        {
            get => _targetSize;
            set => SetProperty(ref _targetSize, value);
        }

        public RedistributeTargetViewModel(string name, double targetSize)
        {
            Name = name;
            _targetSize = targetSize;
        }
    }

    /// <summary>
    /// Edits the target share of each set, what the shares measure and which sessions move;
    /// returns "Targets", "TargetSizeType" and "RedistributionScope".
    /// </summary>
    public class RedistributeViewModel : SimpleDialogViewModelBase
    {
        private RedistributeOn _targetSizeType;
        private RedistributionScope _redistributionScope;
        private RedistributePresets _preset;

        public IReadOnlyList<RedistributeTargetViewModel> Targets { get; private set; }

        public RedistributeOn TargetSizeType
        {
            get => _targetSizeType;
            set => SetProperty(ref _targetSizeType, value);
        }

        public RedistributionScope RedistributionScope
        {
            get => _redistributionScope;
            set => SetProperty(ref _redistributionScope, value);
        }

        /// <summary>
        /// Choosing a preset fills in the train, validation and test shares.
        /// </summary>
        public RedistributePresets Preset
        {
            get => _preset;
            set => SetProperty(ref _preset, value, ApplyPreset);
        }

        public RedistributeViewModel() : base("Redistribute Sessions")
        {
        }

        private void ApplyPreset()
        {
            // StandardDistribution gives train 0.8, validation 0.1 and test 0.1;
            // DistributionWithoutTestSet gives 0.5, 0.5 and 0; any other preset leaves all shares
            // as they are.
            var shares = Preset switch
            {
                RedistributePresets.StandardDistribution => new[] { 0.8, 0.1, 0.1 },
                RedistributePresets.DistributionWithoutTestSet => new[] { 0.5, 0.5, 0.0 },
                _ => null,
            };
            if (shares == null)
            {
                return;
            }

            // Shares are matched to these names by position; a set not found in Targets is skipped
            // and its share is not applied anywhere.
            var names = new[] { LabeledDatabase.TrainSetName, LabeledDatabase.ValidationSetName, LabeledDatabase.TestSetName };
            for (int i = 0; i < names.Length; i++)
            {
                var target = Targets.FirstOrDefault(x => x.Name == names[i]);
                if (target != null)
                {
                    target.TargetSize = shares[i];
                }
            }
        }

        /// <summary>
        /// Never returns null, so OK always closes the dialog; set names must be distinct, because
        /// ToDictionary throws on a repeated key.
        /// </summary>
        protected override DialogParameters GetResult() => new DialogParameters
        {
            { "Targets", Targets.ToDictionary(x => x.Name, x => x.TargetSize) },
            { "TargetSizeType", TargetSizeType },
            { "RedistributionScope", RedistributionScope },
        };

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Targets = parameters.GetValue<IReadOnlyList<RedistributeTargetViewModel>>("Targets");
            TargetSizeType = parameters.GetValue<RedistributeOn>("TargetSizeType");
            RedistributionScope = parameters.GetValue<RedistributionScope>("RedistributionScope");
            // Targets has a private setter that raises no change, so it is raised by hand; the
            // other two values notify through their own setters.
            RaisePropertyChanged(nameof(Targets));
        }
    }
}
