/*
 * Prism dialog view model for a code-generation report. OnDialogOpened reads a message and an
 * ObjectFile from the dialog parameters and copies summaries into bindable properties: the memory
 * segments, the merged layer list, the input and output parameter shapes, and a description of the
 * API style. The accept and cancel commands both close the dialog through RaiseRequestClose, with
 * OK or Cancel respectively.
 */
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using System.Linq;
using System.Collections.Generic;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Dialogs
{
    internal class EdgeReportDialogViewModel : BindableBase, IDialogAware
    {
        private string _title;
        private string? _message;
        /// <summary>
        /// Holds the object from the latest OnDialogOpened call; only that method reads it.
        /// </summary>
        private ObjectFile? _object;
        /// <summary>
        /// Each segment property stays null when the object has no entry for that segment.
        /// </summary>
        private MemorySegmentInfo? _bufferMemory;
        private MemorySegmentInfo? _stateMemory;
        private MemorySegmentInfo? _readonlyMemory;
        private IReadOnlyList<MetaLayerDescription>? _layers;
        private int _layerCount;
        private string? _inputShapeText;
        private string? _outputShapeText;
        private string? _apiDescription;

        public string? Message { get => _message; set => SetProperty(ref _message, value); }
        public MemorySegmentInfo? BufferMemory { get => _bufferMemory; set => SetProperty(ref _bufferMemory, value); }
        public MemorySegmentInfo? StateMemory { get => _stateMemory; set => SetProperty(ref _stateMemory, value); }
        public MemorySegmentInfo? ReadonlyMemory { get => _readonlyMemory; set => SetProperty(ref _readonlyMemory, value); }
        public IReadOnlyList<MetaLayerDescription>? Layers { get => _layers; set => SetProperty(ref _layers, value); }
        public int LayerCount { get => _layerCount; set => SetProperty(ref _layerCount, value); }
        public string? InputShapeText { get => _inputShapeText; set => SetProperty(ref _inputShapeText, value); }
        public string? OutputShapeText { get => _outputShapeText; set => SetProperty(ref _outputShapeText, value); }
        public string? ApiDescription { get => _apiDescription; set => SetProperty(ref _apiDescription, value); }

        public DelegateCommand CancelDialogCommand { get; set; }
        public DelegateCommand AcceptDialogCommand { get; set; }

        public EdgeReportDialogViewModel()
        {
            Title = "Code Generation Report";
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
        }

        private void OnAcceptDialog()
        {
            // Accepting and cancelling differ only in the ButtonResult passed to the listener.
            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public DialogCloseListener RequestClose { get; }

        /// <summary>
        /// The dialog never vetoes closing.
        /// </summary>
        public bool CanCloseDialog() => true;

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Message = parameters.GetValue<string>("Message");
            _object = parameters.GetValue<ObjectFile>("Object");

            // Without an Object parameter, only Message is updated, and the other report
            // properties keep their current values.
            if (_object is not null)
            {
                // One variable serves all three lookups, because TryGetValue overwrites it each
                // time and sets it to null when the key is absent. The Static segment is shown as
                // StateMemory.
                _object.MemorySegments.TryGetValue(MemorySegment.Buffer, out var mem);
                BufferMemory = mem;
                _object.MemorySegments.TryGetValue(MemorySegment.Static, out mem);
                StateMemory = mem;
                _object.MemorySegments.TryGetValue(MemorySegment.ReadOnly, out mem);
                ReadonlyMemory = mem;

                Layers = _object.GetMergedMetaData().Layers;
                LayerCount = Layers.Count;

                // Only parameters flagged as Input are listed, each as "Shape LongTypeName" and
                // joined with ", ". Two inputs give "A x, B y", and no inputs give an empty
                // string.
                InputShapeText = string.Join(", ", _object.InputFunction.Parameters
                    .Where(x => x.Attributes.HasFlag(ParameterAttributes.Input))
                    .Select(x => $"{x.Assignment.Shape} {x.Assignment.Type.GetLongName()}"));

                // Built the same way from OutputFunction, keeping only parameters flagged as
                // Output.
                OutputShapeText = string.Join(", ", _object.OutputFunction.Parameters
                    .Where(x => x.Attributes.HasFlag(ParameterAttributes.Output))
                    .Select(x => $"{x.Assignment.Shape} {x.Assignment.Type.GetLongName()}"));

                // When input and output compare equal, the report shows a function API; otherwise
                // it shows a queue API.
                if (_object.InputFunction == _object.OutputFunction)
                    ApiDescription = "C Function API";
                else
                    ApiDescription = "C Queue API";

                // The result is a suffix on the API text; for example, a queue API whose input
                // function has "time_in" reads "C Queue API with timestamps tracking".
                if (_object.InputFunction.HasParameter("time_in"))
                    ApiDescription += " with timestamps tracking";
                else
                    ApiDescription += " without timestamps tracking";
            }
        }
    }
}
