/*
 * Holds one project model's editable settings for binding and copies them between the view and a
 * NetworkModel. LoadModel fills the fields and the child view-models from the model, then raises
 * one change notification. UpdateModel writes everything back: it parses the learning rate and
 * weight decay text, and writes the custom pre- and postprocessor only when they are enabled.
 * Setters of the persisted settings mark the shared project modified, and the two custom-processor
 * switches also revalidate it. The network, the two processor layer lists, the symbol weights and
 * the build steps are separate child view-models that load and update their own parts of the
 * model.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Brirotra.Natrix.LayerUIControls.ViewModels;
using Brirotra.Natrix.Project;
using ResourceManager = Drarelix.Natrix.Middleware.ResourceManager;
using Drarelix.Natrix.ResourceManager;
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels
{
    /// <summary>
    /// One model of the project: its network, optional own pre- and postprocessor, training
    /// settings and build steps, loaded from and written back to a NetworkModel.
    /// </summary>
    public class NetworkModelViewModel : BindableBase
    {
        /// <summary>
        /// Passed on to each build step view-model created in LoadModel.
        /// </summary>
        private readonly ISystemDialogService _dialogService;
        private readonly IProject _project;
        private Guid _id;
        private string _name;
        private int _epochs;
        private int _batchSize;
        private int _splitCount;
        private int _patience;
        private LossFunction _lossFunction;
        /// <summary>
        /// Learning rate and weight decay are held as text so the user's input stays as typed;
        /// LoadModel formats the model's doubles with the invariant culture, e.g. 0.001 becomes
        /// "0.001", and UpdateModel parses the text back.
        /// </summary>
        private string _learningRate;
        private string _weightDecay;
        private string _trainedModel;
        private string _trainingEnvironment;
        private bool _useCustomPreprocessor;
        private bool _useCustomPostprocessor;
        private bool _useCustomSymbolWeights;
        private LayerListViewModel _customPreprocessor;
        private LayerListViewModel _customPostprocessor;

        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            // Prism runs the callback only when the value actually changes, so setting the same
            // name again does not mark the project modified.
            set => SetProperty(ref _name, value, _project.SetModified);
        }

        public int Epochs
        {
            get => _epochs;
            set => SetProperty(ref _epochs, value, _project.SetModified);
        }

        public int BatchSize
        {
            get => _batchSize;
            set => SetProperty(ref _batchSize, value, _project.SetModified);
        }

        public int SplitCount
        {
            get => _splitCount;
            set => SetProperty(ref _splitCount, value, _project.SetModified);
        }

        public int Patience
        {
            get => _patience;
            set => SetProperty(ref _patience, value, _project.SetModified);
        }

        public LossFunction LossFunction
        {
            get => _lossFunction;
            set => SetProperty(ref _lossFunction, value, _project.SetModified);
        }

        /// <summary>
        /// Kept as entered; written to the model in invariant culture.
        /// </summary>
        public string LearningRate
        {
            get => _learningRate;
            set => SetProperty(ref _learningRate, value, _project.SetModified);
        }

        public string WeightDecay
        {
            get => _weightDecay;
            set => SetProperty(ref _weightDecay, value, _project.SetModified);
        }

        /// <summary>
        /// The trained .h5 file, or null before training.
        /// </summary>
        public string TrainedModel
        {
            get => _trainedModel;
            set => SetProperty(ref _trainedModel, value, _project.SetModified);
        }

        public string TrainingEnvironment
        {
            get => _trainingEnvironment;
            set => SetProperty(ref _trainingEnvironment, value, _project.SetModified);
        }

        public bool UseCustomPreprocessor
        {
            get => _useCustomPreprocessor;
            // Unlike the other settings, switching this calls OnChanged, which revalidates the
            // project as well as marking it modified.
            set => SetProperty(ref _useCustomPreprocessor, value, OnChanged);
        }

        public bool UseCustomPostprocessor
        {
            get => _useCustomPostprocessor;
            set => SetProperty(ref _useCustomPostprocessor, value, OnChanged);
        }

        public bool UseCustomSymbolWeights
        {
            get => _useCustomSymbolWeights;
            set => SetProperty(ref _useCustomSymbolWeights, value, _project.SetModified);
        }

        public SymbolWeightsViewModel CustomSymbolWeights { get; } = new SymbolWeightsViewModel();

        public LayerListViewModel Network { get; }

        /// <summary>
        /// The model's own preprocessor, or the project's when the model uses none of its own.
        /// </summary>
        public LayerListViewModel CustomPreprocessor
        {
            get => _customPreprocessor;
            // Setting a different list only raises a change notification; it neither marks the
            // project modified nor revalidates it.
            set => SetProperty(ref _customPreprocessor, value);
        }

        public LayerListViewModel CustomPostprocessor
        {
            get => _customPostprocessor;
            set => SetProperty(ref _customPostprocessor, value);
        }

        public ObservableCollection<BuildStepViewModel> BuildSteps { get; } = new ObservableCollection<BuildStepViewModel>();

        public NetworkModelViewModel(ISystemDialogService dialogService, ResourceManager resourceManager, IProject project)
        {
            _dialogService = dialogService;
            _project = project;
            // Each model gets three separate layer lists; the network list offers only network
            // units, and both custom lists offer only preprocessor units.
            Network = new LayerListViewModel(dialogService, resourceManager, project) { UnitFilter = UnitFilter.OnlyNetworkUnits };
            CustomPreprocessor = new LayerListViewModel(dialogService, resourceManager, project) { UnitFilter = UnitFilter.OnlyPreprocessorUnits };
            CustomPostprocessor = new LayerListViewModel(dialogService, resourceManager, project) { UnitFilter = UnitFilter.OnlyPreprocessorUnits };
        }

        private void OnChanged()
        {
            _project.SetModified();
            _project.ValidateProject();
        }

        public void LoadModel(NetworkModel model)
        {
            // Fields are assigned directly, bypassing the setters, so loading neither marks the
            // project modified nor revalidates it.
            _id = model.Id;
            _name = model.Name;
            _epochs = model.Epochs;
            _batchSize = model.BatchSize;
            _splitCount = model.SplitCount;
            _patience = model.Patience;
            _lossFunction = model.LossFunction;
            // Invariant formatting keeps a decimal point whatever the UI culture is, matching the
            // invariant parse in UpdateModel.
            _learningRate = model.Optimizer.LearningRate.ToString(CultureInfo.InvariantCulture);
            _weightDecay = model.Optimizer.WeightDecay.ToString(CultureInfo.InvariantCulture);
            _trainedModel = model.TrainedModel;
            _trainingEnvironment = model.TrainingEnvironment;
            _useCustomPreprocessor = model.CustomPreprocessorEnabled;
            _useCustomPostprocessor = model.CustomPostprocessorEnabled;
            _useCustomSymbolWeights = model.CustomSymbolWeightsEnabled;
            // Every property changed at once.
            RaisePropertyChanged(string.Empty);

            // Symbol weights are loaded whether or not custom weights are enabled, and UpdateModel
            // writes them back the same way.
            CustomSymbolWeights.LoadModel(model.CustomSymbolWeights);

            Network.LoadModel(model.Network);
            CustomPreprocessor.LoadModel(model.CustomPreprocessor);
            CustomPostprocessor.LoadModel(model.CustomPostprocessor);

            // Existing rows are dropped first so reloading does not append to the previous model's
            // steps.
            BuildSteps.Clear();
            // A model without build steps gives an empty list; steps are numbered from 1 in stored
            // order, so the third stored step gets number 3.
            foreach (var step in (model.BuildSteps ?? new BuildStepList()).Select((step, index) => new BuildStepViewModel(index + 1, _project, step, _dialogService)))
            {
                BuildSteps.Add(step);
            }
        }

        /// <summary>
        /// A learning rate or weight decay that does not parse keeps the model's value.
        /// </summary>
        public void UpdateModel(NetworkModel model)
        {
            model.Id = Id;
            model.Name = Name;
            model.Epochs = Epochs;
            model.BatchSize = BatchSize;
            model.SplitCount = SplitCount;
            model.Patience = Patience;
            model.LossFunction = LossFunction;
            // Parsing uses NumberStyles.Float and the invariant culture: "1e-3" gives 0.001, but
            // "0,001" or an empty text fails, and the optimizer keeps its previous value.
            if (double.TryParse(LearningRate, NumberStyles.Float, CultureInfo.InvariantCulture, out var learningRate))
            {
                model.Optimizer.LearningRate = learningRate;
            }

            if (double.TryParse(WeightDecay, NumberStyles.Float, CultureInfo.InvariantCulture, out var weightDecay))
            {
                model.Optimizer.WeightDecay = weightDecay;
            }

            model.TrainedModel = TrainedModel;
            model.TrainingEnvironment = TrainingEnvironment;
            model.CustomPreprocessorEnabled = UseCustomPreprocessor;
            model.CustomPostprocessorEnabled = UseCustomPostprocessor;
            model.CustomSymbolWeightsEnabled = UseCustomSymbolWeights;
            CustomSymbolWeights.UpdateModel(model.CustomSymbolWeights);

            // The network is written whatever the custom switches say.
            Network.UpdateModel(model.Network);
            // A model without its own pre- or postprocessor points at the project's; that one is
            // not written into the model.
            if (UseCustomPreprocessor)
            {
                CustomPreprocessor.UpdateModel(model.CustomPreprocessor);
            }

            if (UseCustomPostprocessor)
            {
                CustomPostprocessor.UpdateModel(model.CustomPostprocessor);
            }
            // The build step list is replaced with a new one built from each row's GetModel, in
            // row order.
            model.BuildSteps = new BuildStepList(BuildSteps.Select(x => x.GetModel()));
        }
    }
}
