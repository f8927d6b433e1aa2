/*
 * A bindable copy of an ImageAdvancedOptions object, made for editing in the UI. Each setter uses
 * BindableBase.SetProperty with _project.SetModified as its callback. Prism calls that callback
 * only when the new value differs from the stored one, so the project is flagged as modified only
 * by real changes. LoadModel copies the eight values in through those setters, and UpdateModel
 * copies them back out. Until UpdateModel runs, the ImageAdvancedOptions object itself is not
 * touched.
 */
using Brirotra.Natrix.Project;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels
{
    public class ImageAdvancedOptionsViewModel : BindableBase
    {
        /// <summary>
        /// Shared with the other project view models. Its SetModified marks the whole project as
        /// changed.
        /// </summary>
        private readonly IProject _project;

        public ImageAdvancedOptionsViewModel(IProject project)
        {
            _project = project;
        }

        public ODOptimizer Optimizer
        {
            get { return _optimizer; }
            set
            {
                // Assigning the value it already holds raises no notification and does not mark
                // the project.
                SetProperty(ref _optimizer, value, _project.SetModified);
            }
        }

        /// <summary>
        /// All the double properties below follow the same pattern. No range is enforced here, so
        /// any double, including negative numbers or NaN, is stored as given.
        /// </summary>
        public double LearningRateInitial
        {
            get { return _learningRateInitial; }
            set
            {
                SetProperty(ref _learningRateInitial, value, _project.SetModified);
            }
        }

        public double LearningRateFinal
        {
            get { return _learningRateFinal; }
            set
            {
                SetProperty(ref _learningRateFinal, value, _project.SetModified);
            }
        }

        public double Momentum
        {
            get { return _momentum; }
            set
            {
                SetProperty(ref _momentum, value, _project.SetModified);
            }
        }

        public double WeightDecay
        {
            get { return _weightDecay; }
            set
            {
                SetProperty(ref _weightDecay, value, _project.SetModified);
            }
        }

        public double ConfidenceThresholdValidation
        {
            get { return _confidenceThresholdValidation; }
            set
            {
                SetProperty(ref _confidenceThresholdValidation, value, _project.SetModified);
            }
        }

        public double ConfidenceThresholdPrediction
        {
            get { return _confidenceThresholdPrediction; }
            set
            {
                SetProperty(ref _confidenceThresholdPrediction, value, _project.SetModified);
            }
        }

        public double IouThreshold
        {
            get { return _iouThreshold; }
            set
            {
                SetProperty(ref _iouThreshold, value, _project.SetModified);
            }
        }

        /// <summary>
        /// The backing fields start at their defaults, 0 and the enum's zero value, until LoadModel
        /// runs.
        /// </summary>
        private ODOptimizer _optimizer;
        private double _learningRateInitial;
        private double _learningRateFinal;
        private double _momentum;
        private double _weightDecay;
        private double _confidenceThresholdValidation;
        private double _confidenceThresholdPrediction;
        private double _iouThreshold;

        /// <summary>
        /// Because LoadModel goes through the setters, loading into a new instance marks the
        /// project modified whenever a loaded value differs from the default. For example, loading
        /// a Momentum of 0.9 calls SetModified, while loading 0 does not.
        /// </summary>
        public void LoadModel(ImageAdvancedOptions advancedOptions)
        {
            Optimizer = advancedOptions.Optimizer;
            LearningRateInitial = advancedOptions.LearningRateInitial;
            LearningRateFinal = advancedOptions.LearningRateFinal;
            Momentum = advancedOptions.Momentum;
            WeightDecay = advancedOptions.WeightDecay;
            ConfidenceThresholdValidation = advancedOptions.ConfidenceThresholdValidation;
            ConfidenceThresholdPrediction = advancedOptions.ConfidenceThresholdPrediction;
            IouThreshold = advancedOptions.IouThreshold;
        }

        /// <summary>
        /// Writes all eight values without condition and raises no notifications. The caller
        /// decides when the edits are applied.
        /// </summary>
        public void UpdateModel(ImageAdvancedOptions advancedOptions)
        {
            advancedOptions.Optimizer = Optimizer;
            advancedOptions.LearningRateInitial = LearningRateInitial;
            advancedOptions.LearningRateFinal = LearningRateFinal;
            advancedOptions.Momentum = Momentum;
            advancedOptions.WeightDecay = WeightDecay;
            advancedOptions.ConfidenceThresholdValidation = ConfidenceThresholdValidation;
            advancedOptions.ConfidenceThresholdPrediction = ConfidenceThresholdPrediction;
            // Values are only copied into an existing object. The caller supplies the instance and
            // keeps ownership of it.
            advancedOptions.IouThreshold = IouThreshold;
        }
    }
}
