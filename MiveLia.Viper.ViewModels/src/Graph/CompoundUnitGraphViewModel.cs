/*
 * Builds the view model behind the graph editor for one compound unit document by turning the
 * incoming unit, document-state, project-directory and event streams into bindable values. Editing
 * flags, view transform and paths come from the latest document state, and node and connection
 * lists are kept in step with the unit's ids through the supplied factories. User gestures go to
 * handler objects that only receive dispatch, so every edit is sent back as a Message. Events are
 * filtered to this document's id and forwarded to the layout and clipboard handlers, and each
 * subscription is registered with AddDisposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Brirotra.GraphView.Api;
using MiveLia.Viper.ViewModels.Graph.Handlers;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Core.Routing;
using Microsoft.Msagl.Layout.Layered;

namespace MiveLia.Viper.ViewModels.Graph
{
    public class CompoundUnitGraphViewModel : ReactiveViewModel, IGraphViewModel
    {
        public CompoundUnitGraphViewModel(
            DocumentId documentId,
            IObservable<Unit.Compound> unit,
            IObservable<CompoundUnitDocumentState> documentState,
            IObservable<FileSystemPath> projectDirectory,
            IObservable<Event> events,
            Func<NodeId, NodeType, NodeViewModel> createNode,
            Func<ConnectionId, ConnectionViewModel> createConnection,
            Action<Message> dispatch)
        {
            // Each binding keeps the latest value of its stream and the getter of the same name
            // reads it. Copy only needs a selection, while cut, paste and drop also need the
            // document to be writable; with two nodes selected in a read-only document, CanCopy is
            // true and CanCut is false.
            this.isReadOnly = CreateOneWayBinding(documentState.Select(d => d.IsReadOnly), nameof(IsReadOnly));
            this.canCopy = CreateOneWayBinding(documentState.Select(d => d.SelectedNodeIds.Any()), nameof(CanCopy));
            this.canCut = CreateOneWayBinding(documentState.Select(d => !d.IsReadOnly && d.SelectedNodeIds.Any()), nameof(CanCut));
            this.canPaste = CreateOneWayBinding(documentState.Select(d => !d.IsReadOnly), nameof(CanPaste));
            this.canDrop = CreateOneWayBinding(documentState.Select(d => !d.IsReadOnly), nameof(CanDrop));            
            this.projectDirectory = CreateOneWayBinding(projectDirectory, nameof(ProjectDirectory));
            this.unitFilePath = CreateOneWayBinding(documentState.Select(d => d.UnitFilePath), nameof(UnitFilePath));
            this.offsetX = CreateOneWayBinding(documentState.Select(d => d.ViewTransform.OffsetX), nameof(OffsetX));
            this.offsetY = CreateOneWayBinding(documentState.Select(d => d.ViewTransform.OffsetY), nameof(OffsetY));
            this.scale = CreateOneWayBinding(documentState.Select(d => d.ViewTransform.Scale), nameof(Scale));

            PanAndZoomHandler = new PanAndZoomHandler(dispatch);
            // The lambdas read ProjectDirectory and UnitFilePath when a drop happens, so the
            // handler sees the current paths and not the values at construction time.
            DropHandler = new DropHandler(dispatch, () => ProjectDirectory, () => UnitFilePath);
            SelectAndMoveHandler = new SelectAndMoveHandler(dispatch);
            ConnectHandler = new ConnectHandler(dispatch);
            // The concrete layout handler is held in a local because the subscriptions below call
            // RequestLayout and RequestInitialLayout on it, while the property exposes only
            // ILayoutHandler.
            var layoutHandler = new LayoutHandler(documentId, dispatch);
            LayoutHandler = layoutHandler;
            
            var clipboardHandler = new ClipboardHandler(dispatch);
            ClipboardHandler = clipboardHandler;

            // Deletion is enabled by the state's CanDeleteSelection flag rather than being derived
            // here from IsReadOnly and the selection.
            var canDelete = documentState.Select(d => d.CanDeleteSelection);
            DeleteCommand = BindCommand(() => dispatch(new Message.DeleteSelectedGraphElements()), canDelete);

            // The match function pairs an existing node view model with an (id, type) entry by id
            // alone, and the node type is not compared.
            Nodes = BindListAsViewModels(
                unit.Select(u => u.Nodes.IdsAndTypes),
                p => createNode(p.Item1, p.Item2),
                (vm, p) => vm.Id == p.Item1);

            Connections = BindListAsViewModels(
                unit.Select(u => u.Connections.Ids),
                createConnection,
                (vm, i) => vm.Id == i);

            // The quarter-turn rotation turns the layered layout so layers run across the view
            // instead of top to bottom, with 100 units between layers and between nodes.
            LayoutSettings = new SugiyamaLayoutSettings
            {
                Transformation = PlaneTransformation.Rotation(System.Math.PI / 2),
                EdgeRoutingSettings = { EdgeRoutingMode = EdgeRoutingMode.Spline },
                LayerSeparation = 100,
                NodeSeparation = 100,
            };

            // Layout requests from other documents are ignored; the event's NodeFilter is passed
            // on unchanged to choose which nodes are laid out.
            AddDisposable(events
                .OfType<Event.GraphLayoutRequested>()
                .Where(e => e.DocumentId == documentId)
                .Subscribe(e => layoutHandler.RequestLayout(e.NodeFilter)));

            AddDisposable(documentState
                .SelectDistinct(c => c.RequiresInitialLayout)
                .Subscribe(v =>
                {
                    // Only a true RequiresInitialLayout triggers a request, and a false value does
                    // nothing.
                    if (v)
                        layoutHandler.RequestInitialLayout();
                }));

            // Clipboard XML is delivered asynchronously as an event, so paste data reaches the
            // clipboard handler here rather than through a return value.
            AddDisposable(events
                .OfType<Event.GraphClipboardDataAvailable>()
                .Where(e => e.DocumentId == documentId)
                .Subscribe(e => clipboardHandler.OnClipboardDataAvailable(e.Xml)));
        }

        public bool IsReadOnly => isReadOnly.Value;

        public bool CanCopy => canCopy.Value;

        public bool CanCut => canCut.Value;

        public bool CanPaste => canPaste.Value;

        public bool CanDrop => canDrop.Value;

        public FileSystemPath ProjectDirectory => projectDirectory.Value;

        public FileSystemPath? UnitFilePath => unitFilePath.Value;

        public double OffsetX => offsetX.Value;

        public double OffsetY => offsetY.Value;

        public double Scale => scale.Value;

        public IPanAndZoomHandler PanAndZoomHandler { get; }

        public IDropHandler DropHandler { get; }

        public ISelectAndMoveHandler SelectAndMoveHandler { get; }

        public IConnectHandler ConnectHandler { get; }

        public ILayoutHandler LayoutHandler { get; }

        public IClipbordHandler ClipboardHandler { get; }

        public ICommand DeleteCommand { get; }

        public Microsoft.Msagl.Core.Layout.LayoutAlgorithmSettings LayoutSettings { get; }

        public IEnumerable<INodeViewModel> Nodes { get; }

        public IEnumerable<IConnectionViewModel> Connections { get; }

        private readonly IReactiveOneWayBinding<bool> isReadOnly;

        private readonly IReactiveOneWayBinding<bool> canCopy;

        private readonly IReactiveOneWayBinding<bool> canCut;

        private readonly IReactiveOneWayBinding<bool> canPaste;

        private readonly IReactiveOneWayBinding<bool> canDrop;

        private readonly IReactiveOneWayBinding<FileSystemPath> projectDirectory;

        private readonly IReactiveOneWayBinding<FileSystemPath?> unitFilePath;

        private readonly IReactiveOneWayBinding<double> offsetX;

        private readonly IReactiveOneWayBinding<double> offsetY;

        private readonly IReactiveOneWayBinding<double> scale;
    }
}
