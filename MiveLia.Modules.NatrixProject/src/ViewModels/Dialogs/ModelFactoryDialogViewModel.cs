/*
 * Backs the model wizard dialog. OnDialogOpened copies the project's model factory settings into
 * bindable properties, and the accept command writes them back, builds a network list on a scratch
 * project and returns it under "NewNetworks". Changing HardwareType or ModelFamily re-raises the
 * option lists, whose getters coerce the current family and classifier into what they offer.
 * Regression projects get a fixed three-step pipeline and a loss other than categorical
 * crossentropy. OnDialogOpened must run before accept, because accept reads the project that it
 * stores.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MiveLia.Modules.NatrixProject.ViewModels.Documents;
using MiveLia.Shell.Api.Services;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Project.BuildSteps;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    public class ModelFactoryDialogViewModel : BindableBase, IDialogAware
    {
        #region Private Fields

        /// <summary>
        /// Shows errors raised during generation and is handed to every BuildStepViewModel this
        /// class creates.
        /// </summary>
        private readonly ISystemDialogService _dialogService;
        private ModelFamily _modelFamily;
        private ModelFlavor _modelFlavor;
        private ClassifierType _classifierType;
        private ModelSize _modelSize;
        private Optimization _optimization;
        /// <summary>
        /// Nullable so a three-state check box can bind to it; on accept, null becomes true for
        /// pooling and false for downscale.
        /// </summary>
        private bool? _pooling;
        private bool? _downscale;
        private LowMidHigh _learnRate;
        private LowMidHigh _regularizationFactor;
        /// <summary>
        /// Set only in OnDialogOpened from the "Project" parameter; accept writes into its
        /// ModelFactory and asks it to update the scratch project.
        /// </summary>
        private ProjectDocumentViewModel _project;
        private HardwareType _hardwareType;
        private bool _appendModels;
        private int _epochs;
        private int _batchSize;
        private int _splitCount;
        private int _patience;
        private bool _isModelFamilyDense;
        private LossFunction _lossFunction;
        private ObservableCollection<BuildStepViewModel> _buildSteps;
        private ProjectType _projectType;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// These defaults hold only until OnDialogOpened, which overwrites each of them from the
        /// project's model factory.
        /// </summary>
        public ModelFactoryDialogViewModel(ISystemDialogService dialogService, IPreferencesService preferencesService)
        {
            _dialogService = dialogService;
            PreferencesService = preferencesService;

            LearnRate = LowMidHigh.Mid;
            RegularizationFactor = LowMidHigh.Mid;
            ModelSize = ModelSize.Small;
            Optimization = Optimization.Balanced;
            Downscale = false;
            Pooling = true;

            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
        }

        #endregion Public Constructors

        #region Public Properties

        public IPreferencesService PreferencesService { get; }

        public HardwareType HardwareType
        {
            get { return _hardwareType; }
            set
            {
                SetProperty(ref _hardwareType, value);
                // Both lists depend on the hardware type, so bindings must re-read them, and
                // reading them can reset ModelFamily or ClassifierType.
                RaisePropertyChanged(nameof(AvailableClassifierTypes));
                RaisePropertyChanged(nameof(AvailableModelFamilies));
            }
        }

        public int Epochs
        {
            get { return _epochs; }
            set
            {
                SetProperty(ref _epochs, value);
            }
        }

        public int BatchSize
        {
            get { return _batchSize; }
            set
            {
                SetProperty(ref _batchSize, value);
            }
        }

        public int SplitCount
        {
            get { return _splitCount; }
            set
            {
                SetProperty(ref _splitCount, value);
            }
        }

        public int Patience
        {
            get { return _patience; }
            set
            {
                SetProperty(ref _patience, value);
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

        public ObservableCollection<BuildStepViewModel> BuildSteps
        {
            get { return _buildSteps; }
            set
            {
                SetProperty(ref _buildSteps, value);
            }
        }

        public bool AppendModels
        {
            get { return _appendModels; }
            set
            {
                SetProperty(ref _appendModels, value);
            }
        }

        /// <summary>
        /// True when the class count the factory last recorded differs from the number of symbols
        /// in the project database at open time.
        /// </summary>
        public bool HasClassCountChanged { get; set; }

        /// <summary>
        /// IsModelFamilyDense is derived here, and the classifier list is re-raised because Dense
        /// forces ClassifierType to Dense.
        /// </summary>
        public ModelFamily ModelFamily
        {
            get { return _modelFamily; }
            set
            {
                SetProperty(ref _modelFamily, value);
                RaisePropertyChanged(nameof(AvailableClassifierTypes));
                IsModelFamilyDense = _modelFamily == ModelFamily.Dense;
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

        public bool? Pooling
        {
            get { return _pooling; }
            set
            {
                SetProperty(ref _pooling, value);
            }
        }

        public bool? Downscale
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

        public bool IsModelFamilyDense
        {
            get { return _isModelFamilyDense; }
            set
            {
                SetProperty(ref _isModelFamilyDense, value);
            }
        }

        public Array AvailableModelFlavors
        {
            get { return Enum.GetValues(typeof(ModelFlavor)); }
        }

        /// <summary>
        /// Getter side effect: for Pelrebex only Conv1D and Conv2D are offered, and a ModelFamily
        /// outside that pair is reset to Conv1D while the list is read.
        /// </summary>
        public Array AvailableModelFamilies
        {
            get
            {
                // Example: with Pelrebex hardware and ModelFamily Dense, reading this list sets
                // ModelFamily to Conv1D. That setter re-raises AvailableClassifierTypes and clears
                // IsModelFamilyDense.
                if (HardwareType == HardwareType.Pelrebex)
                {

                    // Kept as Enum[] so Contains compares the boxed current family by value.
                    var availableTypes = new Enum[] { ModelFamily.Conv1D, ModelFamily.Conv2D };
                    if (!availableTypes.Contains(ModelFamily))
                    {
                        ModelFamily = ModelFamily.Conv1D;
                    }
                    return availableTypes;
                }
                return Enum.GetValues(typeof(ModelFamily));
            }
        }

        /// <summary>
        /// Getter side effect: may overwrite ClassifierType so the current value stays within the
        /// returned list; Conv1DLSTM on Pelrebex and any unlisted family yield an empty array.
        /// </summary>
        public Array AvailableClassifierTypes
        {
            get
            {
                var availableTypes = Array.CreateInstance(typeof(ClassifierType), 0);
                switch (ModelFamily)
                {
                    case ModelFamily.Dense:
                        var availableClassifierTypes = new ClassifierType[] { ClassifierType.Dense };
                        // SetProperty raises change notification only when the value differs, so a
                        // classifier that is already Dense stays quiet.
                        ClassifierType = ClassifierType.Dense;
                        availableTypes = availableClassifierTypes;
                        break;
                    case ModelFamily.Conv1D:
                        availableTypes = Enum.GetValues(typeof(ClassifierType));
                        break;
                    case ModelFamily.Conv2D:
                        if (HardwareType == HardwareType.Pelrebex)
                        {
                            // Example: Conv2D on Pelrebex with ClassifierType Dense falls outside
                            // this pair and becomes GlobalAveragePool, while Hybrid would be kept.
                            var availableClassifierTypes2 = new ClassifierType[] { ClassifierType.GlobalAveragePool, ClassifierType.Hybrid };
                            if (!availableClassifierTypes2.Contains(ClassifierType))
                            {
                                ClassifierType = ClassifierType.GlobalAveragePool;
                            }
                            availableTypes = availableClassifierTypes2.ToArray();
                        }
                        else
                        {
                            availableTypes = Enum.GetValues(typeof(ClassifierType));
                        }
                        break;
                    case ModelFamily.Conv1DLSTM:
                        if (HardwareType != HardwareType.Pelrebex)
                        {
                            availableTypes = Enum.GetValues(typeof(ClassifierType));
                        }
                        break;
                }
                return availableTypes;
            }
        }

        public Array AvailableModelSizes
        {
            get { return Enum.GetValues(typeof(ModelSize)); }
        }

        public Array AvailableOptimizations
        {
            get { return Enum.GetValues(typeof(Optimization)); }
        }

        public Array LowMidHighs
        {
            get { return Enum.GetValues(typeof(LowMidHigh)); }
        }

        public ICommand CancelDialogCommand { get; set; }

        public ICommand AcceptDialogCommand { get; set; }

        public ProjectType ProjectType
        {
            get { return _projectType; }
            set
            {
                SetProperty(ref _projectType, value);
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void OnAcceptDialog()
        {
            // Every edited value is written onto the live project's factory before generation
            // starts, so these writes remain even when the try block below fails and the dialog
            // stays open.
            var modelFactory = _project.ModelFactory;
            modelFactory.Epochs = Epochs;
            modelFactory.BatchSize = BatchSize;
            modelFactory.SplitCount = SplitCount;
            modelFactory.Patience = Patience;
            modelFactory.AppendModels = AppendModels;
            modelFactory.HardwareType = HardwareType;
            modelFactory.ModelFamily = ModelFamily;
            modelFactory.ModelFlavor = ModelFlavor;
            modelFactory.ClassifierType = ClassifierType;
            modelFactory.ModelSize = ModelSize;
            modelFactory.Optimization = Optimization;
            // Null check-box states fall back to the same values the constructor starts with.
            modelFactory.Downscale = Downscale ?? false;
            modelFactory.Pooling = Pooling ?? true;
            modelFactory.LearnRate = LearnRate;
            modelFactory.RegularizationFactor = RegularizationFactor;
            // Each step view model is turned back into its model, keeping the collection's order.
            modelFactory.BuildSteps = BuildSteps.Select(x => x.GetModel()).ToList();
            modelFactory.LossFunction = LossFunction;

            // ProjectType is set on the scratch project first, then _project.UpdateModel is
            // applied to it and the scratch factory generates the networks. The project's own
            // factory then loads from the scratch factory, and the generated models are taken from
            // the scratch project.
            var tempProject = new ImProject();
            ModelList newModelList = null;

            try
            {
                tempProject.ProjectType = ProjectType;

                _project.UpdateModel(tempProject);

                tempProject.ModelFactory.GenerateNewNetworkList();

                _project.ModelFactory.LoadModel(tempProject.ModelFactory);

                newModelList = tempProject.Models;
            }
            catch (Exception ex)
            {
                // Any exception is shown in an error dialog, and the method returns without
                // raising a close request, so the wizard stays open.
                _dialogService.ShowErrorDialog(ex.Message);
                return;
            }


            // The caller reads the generated list under the "NewNetworks" key of an OK result.
            var dialogResult = new DialogResult(ButtonResult.OK);
            dialogResult.Parameters.Add("NewNetworks", newModelList);

            RaiseRequestClose(dialogResult);
        }

        private void OnCancelDialog()
        {
            // Cancel closes without parameters and leaves the project's factory untouched, since
            // only accept writes to it.
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        #endregion Private Methods

        #region IDialogAware

        public DialogCloseListener RequestClose { get; }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The caller must pass the project document view model under "Project"; every later
            // step here dereferences it.
            _project = parameters.GetValue<ProjectDocumentViewModel>("Project");
            ProjectType = _project.ProjectType;
            var modelFactory = _project.ModelFactory;

            Epochs = modelFactory.Epochs;
            BatchSize = modelFactory.BatchSize;
            SplitCount = modelFactory.SplitCount;
            Patience = modelFactory.Patience;
            AppendModels = modelFactory.AppendModels;
            // HardwareType and ModelFamily are assigned before the other settings because their
            // setters re-raise the option lists that the classifier and family are chosen from.
            HardwareType = modelFactory.HardwareType;
            ModelFamily = modelFactory.ModelFamily;

            ClassifierType = modelFactory.ClassifierType;
            ModelSize = modelFactory.ModelSize;
            Optimization = modelFactory.Optimization;
            ModelFlavor = modelFactory.ModelFlavor;
            Downscale = modelFactory.Downscale;
            Pooling = modelFactory.Pooling;
            LearnRate = modelFactory.LearnRate;
            RegularizationFactor = modelFactory.RegularizationFactor;

            AppendModels = modelFactory.AppendModels;

            // Regression projects always get a fixed three-step regression pipeline instead of the
            // stored steps.
            if (ProjectType == ProjectType.Regression)
            {
                BuildSteps = new ObservableCollection<BuildStepViewModel>()
                {
                    new BuildStepViewModel(0, _project, new NoMappingBuildStep(), _dialogService),
                    new BuildStepViewModel(1, _project, new TrainingBuildStep(), _dialogService),
                    new BuildStepViewModel(2, _project, new RegressionEvaluationsBuildStep(), _dialogService)
                };

                // CategoricalCrossentropy is not offered for Regression, so a stored one falls back to MeanSquaredError.
                if (modelFactory.LossFunction != LossFunction.CategoricalCrossentropy)
                {
                    LossFunction = modelFactory.LossFunction;
                }
                else
                {
                    LossFunction = LossFunction.MeanSquaredError;
                }
            }
            else
            {
                LossFunction = modelFactory.LossFunction;
                BuildSteps = new ObservableCollection<BuildStepViewModel>(modelFactory.BuildSteps
                .Select((step, order) => new BuildStepViewModel(order + 1, _project, step, _dialogService)));
            }

            // Example: a LastClassCount of 3 with 4 symbols now in the database gives true.
            HasClassCountChanged = modelFactory.LastClassCount != _project.Database.Symbols.Count;
        }

        public string Title { get; } = "Model Wizard";

        #endregion IDialogAware
    }
}
