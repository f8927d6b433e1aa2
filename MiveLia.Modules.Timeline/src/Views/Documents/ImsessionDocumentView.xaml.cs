/*
 * Code-behind for the session document view. It turns each predefined timeline label that has a
 * key shortcut into an Alt+key KeyBinding on this control, which runs the timeline's
 * ActivatePredefinedLabelCommand with the label as parameter. It follows both the data context and
 * its Timeline property, rebinding when either changes, and keeps the bindings in step with the
 * label collection. _boundTimeline records whose handlers and bindings are attached, so
 * DetachTimeline can undo them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.ViewModels;
using MiveLia.Modules.Timeline.ViewModels.Documents;

namespace MiveLia.Modules.Timeline.Views.Documents
{
    internal partial class ImsessionDocumentView : UserControl
    {
        public ImsessionDocumentView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        // The timeline whose labels currently provide this view's shortcut bindings.
        private TimelineViewModel _boundTimeline;

        /// <summary>
        /// Returns at once when nothing is bound. Otherwise it unsubscribes and removes only the
        /// key bindings whose command is this timeline's activate command, leaving other input
        /// bindings alone. The bindings are copied to a list first because removing entries while
        /// enumerating InputBindings would break the enumeration.
        /// </summary>
        private void DetachTimeline()
        {
            if (_boundTimeline == null)
                return;

            _boundTimeline.PredefinedLabels.CollectionChanged -= AddInputBindings;
            _boundTimeline.PropertyChanged -= OnTimeLinePropertyChanged;
            foreach (var binding in InputBindings.Cast<object>().ToList())
                if (binding is KeyBinding ib && ib.Command == _boundTimeline.ActivatePredefinedLabelCommand)
                    InputBindings.Remove(ib);
            _boundTimeline = null;
        }

        /// <summary>
        /// The old view model is unhooked before the new one is hooked, so events from a replaced
        /// document no longer reach this view. If the new Timeline is not a TimelineViewModel, no
        /// shortcuts are added, but the PropertyChanged handler still lets a later Timeline
        /// assignment bind them.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ImsessionDocumentViewModel oldViewModel)
            {
                oldViewModel.Timeline.PredefinedLabels.CollectionChanged -= AddInputBindings;
                oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                DetachTimeline();
            }

            if (e.NewValue is ImsessionDocumentViewModel newViewModel)
            {
                if (newViewModel.Timeline is TimelineViewModel timeline)
                {
                    _boundTimeline = timeline;
                    timeline.PredefinedLabels.CollectionChanged += AddInputBindings;
                    foreach (var label in timeline.PredefinedLabels)
                        AddInputBinding(timeline, label);
                }

                newViewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// This handler reacts only to a replaced Timeline. It drops the previous timeline's
        /// bindings, then binds the current one and also listens for its IsDisposing.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ImsessionDocumentViewModel.Timeline))
                return;

            DetachTimeline();

            if (DataContext is ImsessionDocumentViewModel { Timeline: TimelineViewModel timeline })
            {
                _boundTimeline = timeline;
                timeline.PredefinedLabels.CollectionChanged += AddInputBindings;
                timeline.PropertyChanged += OnTimeLinePropertyChanged;
                foreach (var label in timeline.PredefinedLabels)
                    AddInputBinding(timeline, label);
            }
        }

        /// <summary>
        /// When the current timeline reports IsDisposing as true, the view stops listening to its
        /// labels and properties. The key bindings already added stay in place.
        /// </summary>
        private void OnTimeLinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(TimelineViewModel.IsDisposing))
                return;

            if (DataContext is ImsessionDocumentViewModel { Timeline: TimelineViewModel timeline } && timeline.IsDisposing)
            {
                timeline.PredefinedLabels.CollectionChanged -= AddInputBindings;
                timeline.PropertyChanged -= OnTimeLinePropertyChanged;
            }
        }

        /// <summary>
        /// The handler works against the timeline currently in DataContext, which is not
        /// necessarily the collection that raised the event.
        /// </summary>
        private void AddInputBindings(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (DataContext is not ImsessionDocumentViewModel { Timeline: TimelineViewModel timeline })
                return;

            switch (e.Action)
            {
                // Only labels with a real key get a binding. For example, adding a label whose
                // KeyShortcut is D3 adds Alt+3.
                case NotifyCollectionChangedAction.Add when e.NewItems != null:
                    foreach (object item in e.NewItems)
                        if (item is TimelinePredefinedLabel { KeyShortcut: not null and not Key.None } label)
                            AddInputBinding(timeline, label);
                    break;

                // This removes the first Alt binding whose key matches the label's key. The loop
                // breaks right after Remove, so the changed InputBindings collection is never
                // enumerated further.
                case NotifyCollectionChangedAction.Remove when e.OldItems != null:
                    foreach (object item in e.OldItems)
                        if (item is TimelinePredefinedLabel { KeyShortcut: not null and not Key.None } label)
                            foreach (var binding in InputBindings)
                                if (binding is KeyBinding ib && ib.Key == label.KeyShortcut && ib.Modifiers == ModifierKeys.Alt)
                                {
                                    InputBindings.Remove(ib);
                                    break;
                                }
                    break;

                // Reset carries no old items, so every Alt+0 through Alt+9 binding is removed,
                // whichever label created it.
                case NotifyCollectionChangedAction.Reset:
                    foreach (var binding in InputBindings.Cast<object>().ToList())
                        if (binding is KeyBinding { Key: >= Key.D0 and <= Key.D9, Modifiers: ModifierKeys.Alt } ib)
                            InputBindings.Remove(ib);
                    break;

                // Replace and Move leave the existing bindings as they are.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Labels without a shortcut are skipped. The command parameter is a binding whose Source
        /// is the label, so pressing Alt+key passes that label object to the command.
        /// </summary>
        private void AddInputBinding(TimelineViewModel timeline, TimelinePredefinedLabel label)
        {
            if (!label.KeyShortcut.HasValue)
                return;

            var ib = new KeyBinding(timeline.ActivatePredefinedLabelCommand, label.KeyShortcut.Value, ModifierKeys.Alt);
            BindingOperations.SetBinding(ib, InputBinding.CommandParameterProperty, new Binding { Source = label });
            InputBindings.Add(ib);
        }
    }
}
