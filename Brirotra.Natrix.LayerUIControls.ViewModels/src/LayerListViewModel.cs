/*
 * Keeps an ordered, editable list of layer view models together with the input shape, type and
 * frequency, and turns that list into a processing chain. LoadModel fills the list from a
 * LayerList, resolving each layer's arguments against the unit library, and UpdateModel writes the
 * current state back. Build creates an input pipe and lets each layer build in list order,
 * stopping at the first failure, then records the resulting output shape and type. Commands add
 * layers through a unit browser dialog and delete or reorder the selected layer. Every change to
 * the collection refreshes command enablement and marks the project modified.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.ResourceManager;
using Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs;
using Brirotra.Natrix.Project;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.Events;
using AnalyticsEventArgs = MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    using Shape = Drarelix.Natrix.Object.Shape;

    public class LayerListViewModel : BindableBase, ILayerListInput
    {
        private UnitLayerViewModel _selectedLayer;
        private Shape _inputShape;
        private Shape _outputShape;
        private ValueType _inputType;
        private ValueType _outputType;
        private bool _listIsReadonly;
        private bool _itemsIsReadonly;
        private bool _inputReadonly;
        private bool _canMakeWriteable;
        /// <summary>
        /// Passed to the unit browser as its filter when adding a layer; analytics events are sent
        /// only while it is OnlyPreprocessorUnits.
        /// </summary>
        private UnitFilter _unitFilter;
        private int _numberOfParameters;
        /// <summary>
        /// Resolved from the global container in the constructor instead of being injected.
        /// </summary>
        private readonly IEventReportingService _eventReportingService;

        public ISystemDialogService DialogService
        {
            get;
        }

        public ICodeResourceManager ResourceManager
        {
            get;
        }

        public IProject Project
        {
            get;
        }

        public bool CanMakeWriteable
        {
            get
            {
                return _canMakeWriteable;
            }
            set
            {
                SetProperty(ref _canMakeWriteable, value, nameof(CanMakeWriteable));
            }
        }

        public bool InputReadonly
        {
            get { return _inputReadonly; }
            set
            {
                SetProperty(ref _inputReadonly, value, nameof(InputReadonly));
            }
        }

        public double _inputFrequency;
        /// <summary>
        /// Changing the value marks the project modified only while the input is editable, but the
        /// project is revalidated on every change. Assigning an equal value does neither.
        /// </summary>
        public double InputFrequency
        {
            get
            {
                return _inputFrequency;
            }
            set
            {
                if (this.SetProperty(ref _inputFrequency, value, nameof(InputFrequency)))
                {
                    if (!this.InputReadonly)
                        Project.SetModified();

                    Project.ValidateProject();
                }
            }
        }

        public UnitFilter UnitFilter
        {
            get
            {
                return _unitFilter;
            }
            set
            {
                SetProperty(ref _unitFilter, value, nameof(UnitFilter));
            }
        }

        public Shape InputShape
        {
            get
            {
                return _inputShape;
            }
            set
            {
                // Same rule as InputFrequency: the modified flag respects InputReadonly, and
                // validation always runs when the value actually changes.
                if (this.SetProperty(ref _inputShape, value, nameof(InputShape)))
                {
                    if (!this.InputReadonly)
                        Project.SetModified();

                    Project.ValidateProject();
                }
            }
        }

        /// <summary>
        /// Written by Build and LoadModel without marking the project modified or validating it.
        /// </summary>
        public Shape OutputShape
        {
            get { return _outputShape; }
            set
            {
                SetProperty(ref _outputShape, value, nameof(OutputShape));
            }
        }

        public ValueType InputType
        {
            get
            {
                return _inputType;
            }
            set
            {
                if (this.SetProperty(ref _inputType, value, nameof(InputType)))
                {
                    if (!this.InputReadonly)
                        Project.SetModified();

                    Project.ValidateProject();
                }
            }
        }

        public ValueType OutputType
        {
            get { return _outputType; }
            set
            {
                SetProperty(ref _outputType, value, nameof(OutputType));
            }
        }



        public UnitLayerViewModel SelectedLayer
        {
            get { return _selectedLayer; }
            set
            {
                // The callback re-evaluates every command's CanExecute, because delete and move
                // availability depend on the selection.
                SetProperty(ref _selectedLayer, value, SelectedLayerChanged, nameof(SelectedLayer));
            }
        }

        public ObservableCollection<UnitLayerViewModel> Layers
        {
            get;
        }

        public bool ListIsReadonly
        {
            get { return _listIsReadonly; }
            set
            {
                SetProperty(ref _listIsReadonly, value, nameof(ListIsReadonly));
            }
        }

        public bool ItemsIsReadOnly
        {
            get { return _itemsIsReadonly; }
            set
            {
                SetProperty(ref _itemsIsReadonly, value, nameof(ItemsIsReadOnly));
            }
        }

        public DelegateCommand MakeWritableCommand { get; }

        public DelegateCommand AddLayerCommand { get; }
        public DelegateCommand DeleteLayerCommand { get; }
        public DelegateCommand MoveLayerUpCommand { get; }
        public DelegateCommand MoveLayerDownCommand { get; }

        public int NumberOfParameters
        {
            get
            {
                return _numberOfParameters;
            }
            set 
            {
                SetProperty(ref _numberOfParameters, value, nameof(NumberOfParameters));
            }
        }

        public LayerListViewModel(ISystemDialogService dialogService, ICodeResourceManager resourceManager, IProject project)
        {
            DialogService = dialogService;

            ResourceManager = resourceManager;
            Project = project;

            AddLayerCommand = new DelegateCommand(AddLayer);
            DeleteLayerCommand = new DelegateCommand(DeleteLayer, CanDeleteLayer);
            MoveLayerUpCommand = new DelegateCommand(MoveLayerUp, CanMoveLayerUp);
            MoveLayerDownCommand = new DelegateCommand(MoveLayerDown, CanMoveLayerDown);
            MakeWritableCommand = new DelegateCommand(MakeWritable);

            // Goes through the property setter, so Project must already be assigned here: the
            // setter calls SetModified (InputReadonly is still false) and ValidateProject.
            InputShape = "128,3";
            this.InputFrequency = 1;
            // Written to the field directly, so this default neither marks the project modified
            // nor triggers validation.
            _inputType = ValueType.Float32;
            _eventReportingService = ContainerLocator.Container.Resolve<IEventReportingService>();
            Layers = new ObservableCollection<UnitLayerViewModel>();
            // Any add, remove, move or clear, including the Clear in LoadModel, refreshes command
            // states and marks the project modified.
            Layers.CollectionChanged += (s, e) =>
            {
                SelectedLayerChanged();
                Project.SetModified();
            };
        }

        public void UpdateParameterCount()
        {
            // Every layer receives the same single input named "data", built from the current
            // input shape and type.
            var inputs = new Variables
            {
                ["data"] = new ArrayBuffer(shape: InputShape, type: InputType, segment: MemorySegment.Stack, id: null)
            };

            int totalParamCount = 0;

            foreach (var unit in Layers)
            {
                try
                {
                    unit.UpdateParameterCount(inputs);
                }
                catch (Exception ex)
                {
                    // A failing layer keeps its error message and does not stop the loop, so later
                    // layers are still counted.
                    unit.Error = ex.Message;
                }
                // The layer's count is added even after a failure. For example, layers reporting
                // 10, 0 (failed) and 20 give a total of 30.
                totalParamCount += unit.NumberOfParameters;
            }
            NumberOfParameters = totalParamCount;
        }

        public IArrayBuffer Build(ObjectFileFactory factory = null)
        {
            IArrayBuffer result = null;

            // Without a factory, a factory with the default model id is created for each
            // call.
            if (factory is null)
                factory = new ObjectFileFactory(ResourceManager, modelId: default);

            // The input pipe is named "data", the same name UpdateParameterCount uses for its
            // input.
            var pipe = factory.CreatePipe(InputShape, InputType, "data");

            pipe.DataRateFactor = InputFrequency;

            foreach (var unit in Layers)
            {
                try
                {
                    // result always holds the buffer from the most recent Build call. If that
                    // layer reports an error, its buffer is kept and the loop stops.
                    result = unit.Build(factory);
                    if (unit.Error != null)
                        break;
                }
                catch (Exception ex)
                {
                    // An exception is recorded on the layer and stops the chain, so result keeps
                    // the previous layer's buffer.
                    unit.Error = "Failed to build layer " + unit.DisplayName + ". " + ex.Message;
                    break;
                }
            }

            // With no layers, or a failure in the first one, result is null and the output falls
            // back to the input shape and type. For example, with two layers where the second
            // throws, the output is the first layer's shape.
            OutputShape = result?.Shape ?? InputShape;
            OutputType = result?.Type ?? _inputType;

            return result;
        }

        public void LoadModel(LayerList model)
        {
            InputShape = model.InputShape;
            InputType = model.InputType;
            InputFrequency = model.InputFrequency;
            OutputShape = model.OutputShape;
            OutputType = model.OutputType;
            // The OR means a read-only flag from the model can turn the list read-only but never
            // makes it editable again.
            ListIsReadonly |= model.ListReadOnly;

            Layers.Clear();
            foreach (var layer in model)
            {
                // Stored arguments are resolved against the unit library before each layer view
                // model is created.
                var unitArgs = layer.ResolveArguments(ResourceManager.UnitLibrary);
                Layers.Add(CreateUnitLayerViewModel(layer.UnitName, unitArgs));
            }

            // Clears the read-only state only when CanMakeWriteable is set and the list is
            // currently read-only.
            MakeWritable();
        }

        public void UpdateModel(LayerList model)
        {
            model.InputType = InputType;
            model.InputShape = InputShape;
            model.InputFrequency = InputFrequency;
            model.OutputType = OutputType;
            model.OutputShape = OutputShape;
            model.ListReadOnly = ListIsReadonly;
            // The model's layers are replaced completely, with one Layer per view model in list
            // order and each argument copied by key.
            model.Clear();
            foreach (var layer in Layers)
            {
                var l = new Layer(layer.UnitName);
                foreach (var argument in layer.Arguments)
                {
                    l.Arguments.Add(argument.Key, argument.Value);
                }
                model.Add(l);
            }
        }

        public void ReassignUnits()
        {
            foreach (var unitLayer in Layers)
            {
                unitLayer.ReassignUnits();
            }
        }

        /// <summary>
        /// Only units found in the library as LibraryUnit get the library constructor, which
        /// honours ItemsIsReadOnly. Unknown names and other unit kinds use the constructor that
        /// receives the dialog service.
        /// </summary>
        private UnitLayerViewModel CreateUnitLayerViewModel(string unitName, Dictionary<string, object> arguments)
        {
            if (ResourceManager.UnitLibrary.TryGetValue(unitName, out var unit))
            {
                if (unit is LibraryUnit libUnit)
                    return new UnitLayerViewModel(libUnit, arguments, ItemsIsReadOnly, this);

                return new UnitLayerViewModel(this, DialogService, unitName, arguments);
            }
            return new UnitLayerViewModel(this, DialogService, unitName, arguments);
        }

        private void MakeWritable()
        {
            if (!CanMakeWriteable)
                return;

            if (!ListIsReadonly)
                return;

            // Both list-level flags and every existing layer's flag are cleared together.
            ListIsReadonly = false;
            ItemsIsReadOnly = false;

            foreach (var unit in Layers)
                unit.IsReadonly = false;
        }

        private void AddLayer()
        {
            var library = ResourceManager.UnitLibrary;

            // Without a unit library, the dialog is not shown and nothing happens.
            if (library is null)
                return;

            var parameters = new DialogParameters
            {
                { "Project", Project },
                { "WindowTitle", "Add New Layer" },
                { "ShowAddButton", true },
                { "ShowAdvanced", false },
                { "Units", library },
                { "Filter", _unitFilter },
            };

            DialogService.ShowDialog("/Modules/ModelModule/Dialogs/UnitBrowserDialog", parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    var unit = result.Parameters.GetValue<LibraryUnit>("Unit");
                    var args = result.Parameters.GetValue<Dictionary<string, object>>("Arguments");

                    // Layers added through the dialog always start editable, regardless of
                    // ItemsIsReadOnly.
                    var vm = new UnitLayerViewModel(unit, args, false, this);
                    // IndexOf returns -1 when nothing is selected or the selection is not in the
                    // list. For example, with the selection at index 2 the new layer goes to index
                    // 3, and with no selection it is appended.
                    var index = Layers.IndexOf(SelectedLayer);

                    if (index == -1)
                    {
                        Layers.Add(vm);
                    }
                    else
                    {
                        Layers.Insert(index + 1, vm);
                    }

                    Project.ValidateProject();
                    ReportEvent(AnalyticsEventArgs.TypeOfPreprocessorModification.LayerAdded, vm.DisplayName);
                }
            });
        }

        private void ReportEvent(
            AnalyticsEventArgs.TypeOfPreprocessorModification typeOfModification,
            string affectedLayer)
        {
            try
            {
                // Events without a layer name, or raised outside the preprocessor filter, are
                // dropped.
                if (affectedLayer == null || UnitFilter != UnitFilter.OnlyPreprocessorUnits)
                {
                    return;
                }

                _eventReportingService.ReportEvent(new PreprocessorModifiedEvent(new AnalyticsEventArgs.PreprocessorModifiedEventArgs(
                    typeOfModification,
                    affectedLayer)));
            }
            catch
            {
                // Must not allow reporting failure to hurt main flow
            }
        }

        private void DeleteLayer()
        {
            if (SelectedLayer is null)
                return;

            // Only an OK answer continues. Cancel or closing the dialog leaves the list untouched.
            var result = DialogService.ShowQuestionDialog("Do you want to delete the layer named '" +
                                 SelectedLayer.DisplayName + "' ?",
                MessageBoxButton.OKCancel, "_Yes", "_No", "_Delete", "_Cancel", "Do this for all items", false, null, "Delete layer");

            if (result.Result != ButtonResult.OK)
                return;

            // The name is captured before the layer is removed and the selection is cleared,
            // because the event is reported afterwards.
            var layerName = SelectedLayer.DisplayName;

            Layers.Remove(SelectedLayer);
            ReportEvent(AnalyticsEventArgs.TypeOfPreprocessorModification.LayerRemoved, layerName);
            SelectedLayer = null;
            Project.ValidateProject();
        }

        private bool CanDeleteLayer()
        {
            if (SelectedLayer is null)
                return false;

            return Layers.Contains(SelectedLayer);
        }

        private void MoveLayerUp()
        {
            if (SelectedLayer is null)
                return;

            var index = Layers.IndexOf(SelectedLayer);
            // Returns early both for the first layer (index 0) and for a selection that is not in
            // the list (index -1).
            if (index <= 0)
                return;

            Layers.Move(index, index - 1);
            ReportEvent(AnalyticsEventArgs.TypeOfPreprocessorModification.LayerMovedUp, SelectedLayer.DisplayName);
            Project.ValidateProject();
        }

        private bool CanMoveLayerUp()
        {
            if (SelectedLayer is null)
                return false;

            if (!Layers.Contains(SelectedLayer))
                return false;

            // Also false while the list is empty or the selection was removed, because of the
            // checks above.
            return Layers.IndexOf(SelectedLayer) != 0;
        }

        private void MoveLayerDown()
        {
            if (SelectedLayer is null)
                return;

            var index = Layers.IndexOf(SelectedLayer);
            // For example, with 3 layers and the selection at index 2, nothing moves. An index of
            // -1 means the selection is not in the list.
            if (index < 0 || index >= Layers.Count - 1)
                return;

            Layers.Move(index, index + 1);
            ReportEvent(AnalyticsEventArgs.TypeOfPreprocessorModification.LayerMovedDown, SelectedLayer.DisplayName);
            Project.ValidateProject();
        }

        private bool CanMoveLayerDown()
        {
            if (SelectedLayer is null)
                return false;

            if (!Layers.Contains(SelectedLayer))
                return false;

            return Layers.IndexOf(SelectedLayer) != Layers.Count - 1;
        }

        private void SelectedLayerChanged()
        {
            // Runs on every selection change and every collection change, since each command's
            // availability depends on both.
            AddLayerCommand.RaiseCanExecuteChanged();
            DeleteLayerCommand.RaiseCanExecuteChanged();
            MoveLayerUpCommand.RaiseCanExecuteChanged();
            MoveLayerDownCommand.RaiseCanExecuteChanged();
        }
    }
}
