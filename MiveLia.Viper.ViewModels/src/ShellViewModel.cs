/*
 * Top-level view model that turns streams of events, ids and keys into properties, child view
 * model lists and plain .NET events for the view. The single event stream is split by type into
 * five subscriptions, each re-raising one kind of event, and every subscription is registered
 * through AddDisposable. Child view models are built only through the factory delegates passed in,
 * and each list pairs view models with ids by equal Id. The user's choice of active document is
 * not stored directly: it is sent back as a message through dispatch.
 */
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Viper.ViewModels.Tools;
using MiveLia.Viper.ViewModels.PropertyGrid;
using Drarelix.Viper.Model;
using System;
using System.Reactive.Linq;
using Drarelix.Viper.Core;
using System.Collections.Immutable;
using System.Collections.Generic;
using Brirotra;

namespace MiveLia.Viper.ViewModels
{
    public class ShellViewModel : ReactiveViewModel
    {
        public ShellViewModel(
            IObservable<Event> events,
            IObservable<IImmutableList<DocumentId>> documentIds,
            IObservable<IImmutableList<ToolId>> toolIds,
            IObservable<DocumentId?> activeDocumentId,
            IObservable<PropertyGridKey?> propertyGridKey,
            IObservable<IImmutableList<BackgroundTaskId>> backgroundTaskIds,
            Func<PropertyGridKey, PropertyGridViewModel> createPropertyGrid,
            Func<DocumentId, DocumentViewModel> createDocument,
            Func<ToolId, ToolViewModel> createTool,
            Func<BackgroundTaskId, BackgroundTaskViewModel> createBackgroundTask,
            Action<Message> dispatch)
        {
            // Each handler uses a null-conditional invoke, so an event that arrives while nothing
            // is subscribed is dropped rather than queued or replayed.
            AddDisposable(events
                .OfType<Event.ShowErrorDialogRequested>()
                .Subscribe(e => this.ShowErrorDialogRequested?.Invoke(e.ErrorMessage)));
            AddDisposable(events
                .OfType<Event.WriteToOutputWindowRequested>()
                .Subscribe(e => this.WriteToOutputWindowRequested?.Invoke(e.Message, e.IsError)));
            AddDisposable(events
                .OfType<Event.OpenDocumentRequested>()
                .Subscribe(e => this.OpenDocumentRequested?.Invoke(e.FilePath, e.ExtensionOverride)));
            AddDisposable(events
                .OfType<Event.RefreshDirectoryRequested>()
                .Subscribe(e => this.RefreshDirectoryRequested?.Invoke(e.DirectoryPath)));
            // Its three arguments are read from the event in project, document, unit file path
            // order, matching the delegate signature declared below.
            AddDisposable(events.OfType<Event.ShowReloadModifiedUnitFileDialogRequested>()
                .Subscribe(e => ShowReloadModifiedUnitFileDialogRequested?.Invoke(
                    e.ProjectId,
                    e.DocumentId,
                    e.UnitFilePath)));

            // Values from activeDocumentId update the property. Writing the property from the view
            // dispatches SetActiveDocumentId with the written value, null included, so closing the
            // selection is reported as a message too.
            activeDocumentIdBinding = CreateTwoWayBinding(
                activeDocumentId,
                v => dispatch(new Message.SetActiveDocumentId(v)),
                nameof(ActiveDocumentId));
            // A null key yields a null PropertyGrid without calling the factory. The comparator
            // decides whether the current view model still fits the key. A null view model with a
            // null key gives null == null, which is true. A null view model with a non-null key
            // gives false.
            propertyGridBinding = CreateOneWayAsViewModelBinding<PropertyGridKey, PropertyGridViewModel>(
                propertyGridKey,
                k => k == null ? null : createPropertyGrid(k),
                (vm, k) => vm?.Key == k,
                nameof(PropertyGrid));

            // Documents, background tasks and tool windows are bound the same way. Their factory
            // is used for ids, and the comparator pairs a view model with an id when its Id equals
            // it.
            Documents = BindListAsViewModels(
                documentIds,
                createDocument,
                (vm, id) => vm.Id == id);
            BackgroundTasks = BindListAsViewModels(
                backgroundTaskIds,
                createBackgroundTask,
                (vm, id) => vm.Id == id);
            ToolWindows = BindListAsViewModels(
                toolIds,
                createTool,
                (vm, id) => vm.Id == id);
        }

        public DocumentId? ActiveDocumentId
        {
            get => activeDocumentIdBinding.Value;
            set => activeDocumentIdBinding.Value = value;
        }

        public PropertyGridViewModel? PropertyGrid => propertyGridBinding.Value;

        public IEnumerable<DocumentViewModel> Documents { get; }
        public IEnumerable<BackgroundTaskViewModel> BackgroundTasks { get; }
        public IEnumerable<ToolViewModel> ToolWindows { get; }

        /// <summary>
        /// These events are raised only from the constructor's subscriptions to the events stream.
        /// Each carries the fields copied out of the matching Event case.
        /// </summary>
        public event Action<string>? ShowErrorDialogRequested;
        public event Action<string, bool>? WriteToOutputWindowRequested;
        public event Action<FileSystemPath, string>? OpenDocumentRequested;
        public event Action<FileSystemPath>? RefreshDirectoryRequested;
        public event Action<ProjectId, DocumentId, FileSystemPath>? ShowReloadModifiedUnitFileDialogRequested;

        private readonly IReactiveTwoWayBinding<DocumentId?> activeDocumentIdBinding;
        private readonly IReactiveOneWayBinding<PropertyGridViewModel?> propertyGridBinding;
    }
}
