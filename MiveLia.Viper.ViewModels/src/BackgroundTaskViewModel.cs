/*
 * Presents one background task to the UI from a stream of task snapshots. Each snapshot is
 * projected into title, description, progress, an indeterminate flag and cancellability, and each
 * projection feeds a one-way binding named after the property that reads it. Cancelling does not
 * touch the task: it dispatches a CancelBackgroundTask message carrying the id. Whether the
 * command is enabled comes from the same stream.
 */
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.BackgroundTasks.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;

namespace MiveLia.Viper.ViewModels
{
    public class BackgroundTaskViewModel : ReactiveViewModel, ITaskListItem
    {
        public BackgroundTaskViewModel(BackgroundTaskId id, IObservable<BackgroundTask> task, Action<Message> dispatch)
        {
            Id = id;
            titleBinding = CreateOneWayBinding(
                task.Select(t => t.Title),
                nameof(Title));
            descriptionBinding = CreateOneWayBinding(
                task.Select(t => t.Description),
                nameof(Description));
            // A missing progress becomes 0.0 here, and the binding below reports that same absence
            // as indeterminate. A task with Progress null shows 0 with IsProgressIndeterminate
            // true, while 0.4 shows 0.4 with false.
            progressBinding = CreateOneWayBinding(
                task.Select(t => t.Progress ?? 0.0),
                nameof(Progress));
            isProgressIndeterminateBinding = CreateOneWayBinding(
                task.Select(t => !t.Progress.HasValue),
                nameof(IsProgressIndeterminate));
            isCancellableBinding = CreateOneWayBinding(
                task.Select(t => t.IsCancellable),
                nameof(IsCancellable));

            // The command is enabled only while the latest snapshot is cancellable and not yet
            // cancelled, and the property pattern also yields false for a null task. Once
            // IsCancelled turns true the command disables even though IsCancellable stays true, so
            // no second cancel message can be sent from it.
            CancelCommand = BindCommand(
                () => dispatch(new Message.CancelBackgroundTask(id)),
                task.Select(t => t is { IsCancellable: true, IsCancelled: false }));
        }

        /// <summary>
        /// Fixed from the constructor rather than read from the stream. ShellViewModel matches its
        /// BackgroundTasks items to incoming ids by this value.
        /// </summary>
        public BackgroundTaskId Id { get; }

        public string Title => titleBinding.Value;
        public string Description => descriptionBinding.Value;
        public double Progress => progressBinding.Value;
        public bool IsProgressIndeterminate => isProgressIndeterminateBinding.Value;
        public bool IsCancellable => isCancellableBinding.Value;
        public ICommand CancelCommand { get; }

        private readonly IReactiveOneWayBinding<string> titleBinding;
        private readonly IReactiveOneWayBinding<string> descriptionBinding;
        private readonly IReactiveOneWayBinding<double> progressBinding;
        private readonly IReactiveOneWayBinding<bool> isProgressIndeterminateBinding;
        private readonly IReactiveOneWayBinding<bool> isCancellableBinding;
    }
}
