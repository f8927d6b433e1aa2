/*
 * A bindable copy of a ModelFactory object. It owns child view models for augmentation and
 * advanced options, which share the same project. About half of the setters call
 * _project.SetModified when their value changes. The others, such as AppendModels, ModelFamily and
 * LossFunction, only raise change notifications. Setting YoloVersion recomputes the derived
 * NumberOfModelParameters. LoadModel copies everything in and UpdateModel copies everything out,
 * including a copied list of build steps.
 */
using System.Collections.Generic;
using Brirotra.Natrix.Project;
using Drarelix.Natrix.Object;

namespace MiveLia.Modules.NatrixProject.ViewModels
{
    public class ModelFactoryViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Declared nullable, but the only constructor always assigns it. The setters'
        /// null-forgiving calls rely on that.
        /// </summary>
        private IProject? _project;
        public int Epochs
        {
            get { return _epochs; }
            set
            {
                // Marks the project modified only when the epoch count actually changes.
                SetProperty(ref _epochs, value, _project!.SetModified);
            }
        }

        public int BatchSize
        {
            get { return _batchSize; }
            set
            {
                SetProperty(ref _batchSize, value, _project!.SetModified);
            }
        }

        public int SplitCount
        {
            get { return _splitCount; }
            set
            {
                SetProperty(ref _splitCount, value, _project!.SetModified);
            }
        }

        public int Patience
        {
            get { return _patience; }
            set
            {
                SetProperty(ref _patience, value, _project!.SetModified);
            }
        }

        public HardwareType HardwareType
        {
            get { return _hardwareType; }
            set
            {
                SetProperty(ref _hardwareType, value, _project!.SetModified);
            }
        }

        /// <summary>
        /// The backing fields for the properties in this area are placed right after the property
        /// that uses them.
        /// </summary>
        private HardwareType _hardwareType;
        public Shape LastNetworkInputShape
        {
            get { return _lastNetworkInputShape; }
            set
            {
                SetProperty(ref _lastNetworkInputShape, value, _project!.SetModified);
            }
        }
        private Shape _lastNetworkInputShape;
        /// <summary>
        /// Setting this alone does not recompute NumberOfModelParameters. The count is used only
        /// when YoloVersion is set, so that setter must run afterwards.
        /// </summary>
        public int LastClassCount
        {
            get { return _lastClassCount; }
            set
            {
                SetProperty(ref _lastClassCount, value, _project!.SetModified);
            }
        }
        private int _lastClassCount;
        public bool AppendModels
        {
            get { return _appendModels; }
            set
            {
                // No SetModified callback. Toggling this raises a notification but does not flag
                // the project.
                SetProperty(ref _appendModels, value);
            }
        }
        /// <summary>
        /// A plain auto-property with no notification. LoadModel replaces the whole list, so
        /// bindings do not see edits made inside it.
        /// </summary>
        public List<IBuildStep> BuildSteps { get; set; }

        /// <summary>
        /// A plain auto-property. Changes to it are neither notified nor flagged until UpdateModel
        /// copies it out.
        /// </summary>
        public string TrainingEnvironment { get; set; }

        public ModelFamily ModelFamily
        {
            get { return _modelFamily; }
            set
            {
                // The enum settings from here to LossFunction only notify. They never call
                // SetModified.
                SetProperty(ref _modelFamily, value);
            }
        }

        public ModelFlavor ModelFlavor
        {
            get { return _modelFlavor; }
            set
            {
                SetProperty(ref _modelFlavor, value);
            }
        }

        public ClassifierType ClassifierType
        {
            get { return _classifierType; }
            set
            {
                SetProperty(ref _classifierType, value);
            }
        }

        public ModelSize ModelSize
        {
            get { return _modelSize; }
            set
            {
                SetProperty(ref _modelSize, value);
            }
        }

        public Optimization Optimization
        {
            get { return _optimization; }
            set
            {
                SetProperty(ref _optimization, value);
            }
        }

        public bool Pooling
        {
            get { return _pooling; }
            set
            {
                SetProperty(ref _pooling, value);
            }
        }

        public bool Downscale
        {
            get { return _downscale; }
            set
            {
                SetProperty(ref _downscale, value);
            }
        }

        public LowMidHigh LearnRate
        {
            get { return _learnRate; }
            set
            {
                SetProperty(ref _learnRate, value);
            }
        }

        public LowMidHigh RegularizationFactor
        {
            get { return _regularizationFactor; }
            set
            {
                SetProperty(ref _regularizationFactor, value);
            }
        }

        public LossFunction LossFunction
        {
            get { return _lossFunction; }
            set
            {
                SetProperty(ref _lossFunction, value);
            }
        }

        /// <summary>
        /// Both children receive the same project, so their edits flag it as well.
        /// </summary>
        public ModelFactoryViewModel(IProject project)
        {
            _project = project;

            Augmentation = new ImageAugmentationViewModel(_project);
            AdvancedOptions = new ImageAdvancedOptionsViewModel(_project);
        }

        public YoloVersion YoloVersion
        {
            get { return _yoloVersion; }
            set
            {
                SetProperty(ref _yoloVersion, value, _project!.SetModified);

                // Runs on every assignment, even when SetProperty found no change. Reassigning the
                // same version therefore still refreshes the parameter count.
                UpdateModelParameters(YoloVersion);
            }
        }

        /// <summary>
        /// This switches on the property and not on the argument. Versions other than yolov5n and yolov8n
        /// leave the previous count unchanged.
        /// </summary>
        private void UpdateModelParameters(YoloVersion yoloVersion)
        {
            // Only two versions have formulas. Any other version leaves the previous count in
            // place.
            switch (YoloVersion)
            {
                case YoloVersion.yolov5n:
                    // Example: yolov5n with 10 classes gives 2,508,659 + 18,500 = 2,527,159.
                    NumberOfModelParameters = 2_508_659 + LastClassCount * 1850;
                    break;
                case YoloVersion.yolov8n:
                    // Example: yolov8n with 10 classes gives 3,011,043 + 18,500 = 3,029,543.
                    NumberOfModelParameters = 3_011_043 + LastClassCount * 1850;
                    break;
            }
        }

        /// <summary>
        /// A derived value that is only notified. It is not marked as a project change, and
        /// UpdateModel does not write it back.
        /// </summary>
        public int NumberOfModelParameters
        {
            get { return _numberOfModelParameters; }
            set
            {
                SetProperty(ref _numberOfModelParameters, value);
            }
        }

        public int ImageSize
        {
            get { return _imageSize; }
            set
            {
                SetProperty(ref _imageSize, value, _project!.SetModified);
            }
        }

        public string DefaultModelName
        {
            get { return _defaultModelName; }
            set
            {
                SetProperty(ref _defaultModelName, value, _project!.SetModified);
            }
        }

        public ImageAugmentationViewModel Augmentation { get; }
        public ImageAdvancedOptionsViewModel AdvancedOptions { get; }
        /// <summary>
        /// Backing fields for the properties that have no field next to them. They start at default
        /// values, so _defaultModelName starts as null.
        /// </summary>
        private int _epochs;
        private int _batchSize;
        private int _splitCount;
        private int _patience;
        private bool _appendModels;
        private ModelFamily _modelFamily;
        private ModelFlavor _modelFlavor;
        private ClassifierType _classifierType;
        private ModelSize _modelSize;
        private Optimization _optimization;
        private bool _pooling;
        private bool _downscale;
        private LowMidHigh _learnRate;
        private LowMidHigh _regularizationFactor;
        private LossFunction _lossFunction;
        private YoloVersion _yoloVersion;
        private int _imageSize;
        private int _numberOfModelParameters;
        private string _defaultModelName;

        /// <summary>
        /// The order matters. LastClassCount is set before YoloVersion so that the YoloVersion
        /// setter computes the parameter count with the loaded class count, not the old one.
        /// </summary>
        public void LoadModel(ModelFactory model)
        {
            Epochs = model.Epochs;
            BatchSize = model.BatchSize;
            Patience = model.Patience;
            SplitCount = model.SplitCount;
            AppendModels = model.AppendModels;
            HardwareType = model.HardwareType;
            LastNetworkInputShape = model.LastNetworkInputShape;
            LastClassCount = model.LastClassCount;
            // Copies the list, so editing BuildSteps does not change the model's list before
            // UpdateModel.
            BuildSteps = new List<IBuildStep>(model.BuildSteps);
            TrainingEnvironment = model.TrainingEnvironment;
            ModelFamily = model.ModelFamily;
            ModelFlavor = model.ModelFlavor;
            Downscale = model.Downscale;
            ClassifierType = model.ClassifierType;
            ModelSize = model.ModelSize;
            Optimization = model.Optimization;
            Pooling = model.Pooling;
            LearnRate = model.LearnRate;
            RegularizationFactor = model.RegularizationFactor;
            LossFunction = model.LossFunction;
            YoloVersion = model.YoloVersion;
            ImageSize = model.ImageSize;
            DefaultModelName = model.DefaultModelName;

            // The children are loaded last. Their setters flag the project on any value that
            // differs from their current one.
            Augmentation.LoadModel(model.Augmentation);
            AdvancedOptions.LoadModel(model.AdvancedOptions);
        }

        /// <summary>
        /// Overwrites every value in the model and raises nothing. NumberOfModelParameters is not
        /// among them.
        /// </summary>
        public void UpdateModel(ModelFactory model)
        {
            model.Epochs = Epochs;
            model.BatchSize = BatchSize;
            model.Patience = Patience;
            model.SplitCount = SplitCount;
            model.AppendModels = AppendModels;
            model.HardwareType = HardwareType;
            model.LastNetworkInputShape = LastNetworkInputShape;
            model.LastClassCount = LastClassCount;
            // Wraps the edited list in a new BuildStepList instead of writing into the model's
            // existing list.
            model.BuildSteps = new BuildStepList(BuildSteps);
            model.TrainingEnvironment = TrainingEnvironment;
            model.ModelFamily = ModelFamily;
            model.ModelFlavor = ModelFlavor;
            model.Downscale = Downscale;
            model.ClassifierType = ClassifierType;
            model.ModelSize = ModelSize;
            model.Optimization = Optimization;
            model.Pooling = Pooling;
            model.LearnRate = LearnRate;
            model.RegularizationFactor = RegularizationFactor;
            model.LossFunction = LossFunction;
            model.YoloVersion = YoloVersion;
            model.ImageSize = ImageSize;
            model.DefaultModelName = DefaultModelName;
            // Writes the children into the model's existing sub-objects, which stay the same
            // instances.
            Augmentation.UpdateModel(model.Augmentation);
            AdvancedOptions.UpdateModel(model.AdvancedOptions);
        }
    }
}
