/*
 * Turns an observable stream of compound unit document contexts into the properties, context menu
 * and commands of a document view. The constructor derives named observables from the context and
 * wraps most of them in one-way or two-way bindings, whose Value backs the read-only properties
 * declared after it. User actions never change state directly: each command, menu item and two-way
 * setter calls dispatch with a Message. Two child view models are created through factories, and
 * the context menu is built once and then only follows its bound observables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Drarelix.Viper;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph;
using MiveLia.Viper.ViewModels.Menu;
using MiveLia.Viper.ViewModels.UnitUsageTree;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Documents
{
    /// <summary>
    /// All bindings, children and commands are created in the constructor, so the view model has no
    /// setup step that must be called afterwards.
    /// </summary>
    public class CompoundUnitDocumentViewModel : DocumentViewModel
    {
        public CompoundUnitDocumentViewModel(DocumentId id, IObservable<CompoundUnitDocumentContext> documentContext, IObservable<bool?> nonProjectDocumentModified, Func<CompoundUnitGraphViewModel> createCompoundUnitGraph, Func<UnitUsageTreeViewModel> createUnitUsageTree, Func<NodeId, MenuItemViewModelBase> createErrorNodeMenuItem, Action<Message> dispatch)
            : base(id, dispatch)
        {
            var state = documentContext.SelectDistinct(c => c.State);
            var linkContext = documentContext.Select(c => c.LinkContext);
            // CombineLatest emits only after both sources have produced a value. A non-null value
            // from nonProjectDocumentModified overrides the state's flag: (true, false) gives
            // true, while (null, false) falls back to false.
            var isModified = nonProjectDocumentModified.CombineLatest(state.Select(d => d.IsModified), (nm, m) => nm ?? m);
            var showDefaultConnectors = documentContext.Select(c => c.UserSettings.ShowDefaultConnectors);
            // Title fallback: the display name, else the unit file's name, else the raw unit id
            // string.
            var name = state.Select(d => d.Unit.Info.DisplayName ?? d.UnitFilePath?.Name ?? d.Unit.Id.Id);
            var filePath = state.Select(d => d.UnitFilePath?.Path);
            var isReadOnly = state.Select(d => d.IsReadOnly);
            var canSaveDocument = state.Select(d => d.CanSaveDocument);
            // A null link context fails the pattern, so it counts as not the default link name.
            var isDefaultLinkName = linkContext.Select(c => c is LinkContext { LinkedNodePath.NodeIdPath: null });
            // The remote-execute button appears only when the link name is the default and
            // BuildConfigurationProxy reports a debug build.
            var showExecuteGraphRemoteButton = isDefaultLinkName.Select(e => e && BuildConfigurationProxy.IsDebugBuild);
            // Because it is the negation of isDefaultLinkName, this is also true when the link
            // context is null, so the context tree is shown in that case.
            var isNotDefaultLinkName = isDefaultLinkName.Select(e => !e);
            // This is true only when the unit has a context and the link context is non-null with
            // a non-null NodeIdPath. The "not null" pattern also rejects a null LinkContext, so a
            // missing link never enables context selection.
            var canSelectContext = documentContext.Select(c => c is { UnitHasContext: true, LinkContext: not null and not { LinkedNodePath.NodeIdPath: null } });
            // A null link context maps to an empty list, which keeps the "Nodes with Error"
            // submenu disabled.
            var errorNodeList = linkContext.Select(c => c?.Errors.Ids ?? (IImmutableList<NodeId>)ImmutableArray<NodeId>.Empty);
            // Access requires the default link name, zero errors and at least one connected track
            // node. For example, a single error id makes Count 1 and disables access.
            var canAccessLink = linkContext.Select(c => c is { LinkedNodePath.NodeIdPath: null, Errors: { Count: 0 }, HasConnectedTrackNodes: true });
            // The same test is built as a separate observable. It gates the Start and Generate
            // menu items and ExecuteGraphCommand.
            var canDebugExecute = linkContext.Select(c => c is { LinkedNodePath.NodeIdPath: null, Errors: { Count: 0 }, HasConnectedTrackNodes: true });
            var showStartButton = isDefaultLinkName;
            var canExecuteGraphRemote = canAccessLink.Select(s => s && BuildConfigurationProxy.IsDebugBuild);
            var showGenerateSourceCodeCodeButton = isDefaultLinkName;
            var showInspectGraphCodeCommandButton = showExecuteGraphRemoteButton;
            var showContextTree = isNotDefaultLinkName;
            // `is true` maps both a null context and a false flag to false.
            var hasDeprecatedProtocolCaptureNode = linkContext.Select(c => c?.HasDeprecatedProtocolCaptureNode is true);
            documentTitleBinding = CreateOneWayBinding(name, nameof(DocumentTitle));
            filePathBinding = CreateOneWayBinding(filePath, nameof(FilePath));
            isReadOnlyBinding = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
            isModifiedBinding = CreateOneWayBinding(isModified, nameof(IsModified));
            // Reads come from user settings in the context, and writes only dispatch
            // SetShowDefaultConnectors. The displayed value changes once a new context arrives.
            showDefaultConnectorsBinding = this.CreateTwoWayBinding(showDefaultConnectors, v => dispatch(new Message.SetShowDefaultConnectors(v)), nameof(ShowDefaultConnectors));
            hasDeprecatedSerialCaptureProtocolVersionNodeBinding = this.CreateOneWayBinding(hasDeprecatedProtocolCaptureNode, nameof(HasDeprecatedSerialCaptureProtocolVersionNode));
            showConnectionValuesBinding = this.CreateTwoWayBinding(state.Select(d => d.ShowConnectionValues), v => dispatch(new Message.SetShowConnectionValues(v)), nameof(ShowConnectionValues));
            // This uses the same non-null test that overrides IsModified above, so a
            // deleted-project signal and the modified override always go together.
            isProjectDeletedBinding = CreateOneWayBinding(nonProjectDocumentModified.Select(m => m != null),nameof(IsProjectDeleted));

            // The children are built by their factories and registered through AddChildViewModel.
            // UnitUsageTree must exist before the menu below embeds it as custom content.
            CompoundUnitGraph = AddChildViewModel(createCompoundUnitGraph);
            UnitUsageTree     = AddChildViewModel(createUnitUsageTree);

            // The predicate matches an existing menu item to a node id by comparing its Tag, so
            // items are tied to error ids rather than to list positions.
            var errorNodeItems = BindListAsViewModels(errorNodeList, createErrorNodeMenuItem, (vm, t) => Equals(vm.Tag, t));

            // Every enable flag here is an observable, so menu items update with the context. The
            // Save label follows the title, so a unit named "Mixer" shows "Save Mixer". The
            // checkable item shares showDefaultConnectors and its dispatch with the two-way
            // binding above.
            ContextMenuItems = new MenuBuilder(AddChildViewModel)
                               .AddCommandItem("Start",                     "IconsExtra/Play_16x.png",    () => dispatch(new Message.ExecuteGraph()),          canDebugExecute)
                               .AddCommandItem("Generate Source Code...",   "IconsVS/CFile.png",          () => dispatch(new Message.GenerateSourceCode()),    canDebugExecute)
                               .AddCommandItem("Layout Graph",              "IconsVS/ButterflyGraphMode.png", () => dispatch(new Message.LayoutGraph()),          isReadOnly.Select(i => !i))
                               .AddSeparator()
                               .AddSubMenuItem("Unit Usages",               builder => builder.AddCustomContentItem(UnitUsageTree), canSelectContext)
                               .AddSubMenuItem("Nodes with Error",          errorNodeItems,                  errorNodeList.Select(i => i.Count > 0))
                               .AddSeparator()
                               .AddCommandItem(name.Select(t => $"Save {t}"),"IconsVS/Save.png",             "Ctrl+S",                  () => dispatch(new Message.SaveCompoundUnit(id)), canSaveDocument)
                               .AddSeparator()
                               .AddCommandItem("Paste",                     "IconsVS/Paste.png",             "Ctrl+V",                  ApplicationCommands.Paste)
                               .AddSeparator()
                               .AddCheckableItem("Show/Hide Connector Values", "IconsVS/Link.png", showDefaultConnectors, v => dispatch(new Message.SetShowDefaultConnectors(v)))
                               .Items;
            showStartButtonBinding = CreateOneWayBinding(showStartButton, nameof(ShowStartButton));
            showExecuteGraphRemoteButtonBinding = CreateOneWayBinding(showExecuteGraphRemoteButton, nameof(ShowExecuteGraphRemoteButton));
            showGenerateSourceCodeCodeButtonBinding = CreateOneWayBinding(showGenerateSourceCodeCodeButton, nameof(ShowGenerateSourceCodeCodeButton));
            showInspectGraphCodeCommandButtonBinding = CreateOneWayBinding(showInspectGraphCodeCommandButton, nameof(ShowInspectGraphCodeCommandButton));
            showContextTreeBinding = CreateOneWayBinding(showContextTree, nameof(ShowContextTree));
            canSelectContextBinding = CreateOneWayBinding(canSelectContext, nameof(CanSelectContext));
            ExecuteGraphCommand = BindCommand(() => dispatch(new Message.ExecuteGraph()), canDebugExecute);
            ExecuteGraphRemoteCommand = BindCommand(() => dispatch(new Message.ExecuteGraphRemote()), canExecuteGraphRemote);
            // Unlike the Generate menu item, this command is gated by the default-link-name flag
            // alone, not by the error and track-node checks.
            GenerateSourceCodeCommand = BindCommand(() => dispatch(new Message.GenerateSourceCode()), showGenerateSourceCodeCodeButton);
            // This is enabled under the same condition as the remote-execute button: default link
            // name and a debug build.
            InspectGraphCodeCommand = BindCommand(() => dispatch(new Message.InspectGraphCode()), showInspectGraphCodeCommandButton);
            // Pre-processing needs the full link access test: default link, no errors and
            // connected track nodes.
            PreProcessDataCommand = BindCommand(() => dispatch(new Message.PreProcessData()), canAccessLink);

            // Layout is disabled whenever the state is read-only, which matches the "Layout Graph"
            // menu item.
            DoAutomaticLayoutCommand = BindCommand(() => dispatch(new Message.LayoutGraph()),   isReadOnly.Select(r => !r));
        }

        /// <summary>
        /// Each binding pushes its observable's latest value into the named property, and the
        /// getter below just returns Value.
        /// </summary>
        private readonly IReactiveOneWayBinding<string> documentTitleBinding;
        private readonly IReactiveOneWayBinding<string> filePathBinding;
        private readonly IReactiveOneWayBinding<bool> isReadOnlyBinding;
        private readonly IReactiveOneWayBinding<bool> isModifiedBinding;
        private readonly IReactiveOneWayBinding<bool> hasDeprecatedSerialCaptureProtocolVersionNodeBinding;

        private readonly IReactiveOneWayBinding<bool> isProjectDeletedBinding;
        private readonly IReactiveOneWayBinding<bool> showStartButtonBinding;
        private readonly IReactiveOneWayBinding<bool> showExecuteGraphRemoteButtonBinding;
        private readonly IReactiveOneWayBinding<bool> showGenerateSourceCodeCodeButtonBinding;
        private readonly IReactiveOneWayBinding<bool> showInspectGraphCodeCommandButtonBinding;

        private readonly IReactiveOneWayBinding<bool> showContextTreeBinding;
        private readonly IReactiveOneWayBinding<bool> canSelectContextBinding;

        public string DocumentTitle => documentTitleBinding.Value;

        public string FilePath => filePathBinding.Value;

        public bool IsReadOnly => isReadOnlyBinding.Value;

        public bool IsModified => isModifiedBinding.Value;

        private readonly IReactiveTwoWayBinding<bool> showDefaultConnectorsBinding;

        /// <summary>
        /// Setting this goes through the two-way binding, which dispatches SetShowDefaultConnectors
        /// rather than storing the value locally.
        /// </summary>
        public bool ShowDefaultConnectors { get => showDefaultConnectorsBinding.Value; set => showDefaultConnectorsBinding.Value = value; }

        /// <summary>
        /// Unlike ShowDefaultConnectors, this binding reads from the document state instead of user
        /// settings.
        /// </summary>
        private readonly IReactiveTwoWayBinding<bool> showConnectionValuesBinding;

        /// <summary>
        /// The setter dispatches SetShowConnectionValues through the binding. The getter reflects
        /// whatever the state reports next.
        /// </summary>
        public bool ShowConnectionValues { get => showConnectionValuesBinding.Value; set => showConnectionValuesBinding.Value = value; }

        public bool IsProjectDeleted => isProjectDeletedBinding.Value;

        public CompoundUnitGraphViewModel CompoundUnitGraph { get; }

        public UnitUsageTreeViewModel UnitUsageTree { get; }

        /// <summary>
        /// The list is fixed after construction, and only the items' labels, enable flags and the
        /// error submenu change over time.
        /// </summary>
        public IEnumerable<MenuItemViewModelBase> ContextMenuItems { get; }

        public bool ShowStartButton => showStartButtonBinding.Value;

        public bool ShowExecuteGraphRemoteButton => showExecuteGraphRemoteButtonBinding.Value;

        public bool ShowGenerateSourceCodeCodeButton => showGenerateSourceCodeCodeButtonBinding.Value;

        public bool ShowInspectGraphCodeCommandButton => showInspectGraphCodeCommandButtonBinding.Value;

        public bool ShowContextTree => showContextTreeBinding.Value;

        public bool CanSelectContext => canSelectContextBinding.Value;

        /// <summary>
        /// This is false whenever there is no link context, because of the `is true` test on the
        /// source observable.
        /// </summary>
        public bool HasDeprecatedSerialCaptureProtocolVersionNode => hasDeprecatedSerialCaptureProtocolVersionNodeBinding.Value;

        public ICommand ExecuteGraphCommand { get; }

        public ICommand ExecuteGraphRemoteCommand { get; }

        public ICommand GenerateSourceCodeCommand { get; }

        public ICommand InspectGraphCodeCommand { get; }

        public ICommand DoAutomaticLayoutCommand { get; }

        public ICommand PreProcessDataCommand { get; }
    }
}
