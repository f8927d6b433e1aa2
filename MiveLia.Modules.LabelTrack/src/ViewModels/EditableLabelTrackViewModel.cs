/*
 * Presents an editable label track: labels loaded from the repository, or arriving on a stream,
 * become EditableLabel instances in an undoable collection, and the timeline edits them.
 * Collection changes and label property changes both lead to UpdateTrackInterval and
 * UpdateErrorMessage, so the track extent and the validation text follow every edit. Edits set
 * MetaModified and PayloadModified, and SavePayload or CreatePayload writes the current labels
 * back. Live labeling grows one label with a 30 Hz dispatcher timer between StartLiveLabeling and
 * StopLiveLabeling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Brirotra;
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Track.Repositories.TrackRepositories;
using MiveLia.Wpf.UndoRedo;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;

namespace MiveLia.Modules.LabelTrack.ViewModels
{
    internal class EditableLabelTrackViewModel : LabelTrackBaseViewModel, IEditableLabelTrack
    {
        private readonly IEventReportingService _eventReportingService;
        /// <summary>
        /// Dispatcher timer, so its ticks run on the UI thread; it runs only between
        /// StartLiveLabeling and StopLiveLabeling.
        /// </summary>
        private readonly DispatcherTimer _uiUpdateThread;

        /// <summary>
        /// Cached union of all label intervals; it changes only through UpdateTrackInterval, which
        /// raises TrackInterval when it differs.
        /// </summary>
        private TimeInterval _trackInterval;
        private ILabelTrackRepository _dataRepository;
        private bool _canPaste;
        private UndoableCollection<ILabel> _labels;
        /// <summary>
        /// The label being extended during live labeling, or null when none is running.
        /// </summary>
        private EditableLabel _currentLiveLabel;

        public override TimeInterval TrackInterval => _trackInterval;

        public bool CanPaste
        {
            get { return _canPaste; }
            set { SetProperty(ref _canPaste, value); }
        }

        public ICommand PasteLabelCommand { get; }
        public ICommand NewLabelCommand { get; }
        public ICommand ShowOffsetToolCommand { get; }

        public EditableLabelTrackViewModel(ITimelineViewModel timeline, ILabelTrackRepository dataRepository, IPropertiesService propertiesService) : base(timeline, dataRepository, propertiesService)
        {
            // Add and remove on this collection are recorded in the timeline's undo context, with
            // descriptions built when needed so they use the current Name.
            _labels = new(timeline.UndoRedoContext,
               (() => $"[{Name}] Label added", ActionType.Change),
               (() => $"[{Name}] Label removed", ActionType.Change));
            // Hooked before the initial load so that the reset raised by AddLabels already
            // recomputes interval and errors.
            _labels.CollectionChanged += LabelsCollectionChanged;

            _eventReportingService = ContainerLocator.Container.Resolve<IEventReportingService>();

            _dataRepository = dataRepository;

            _uiUpdateThread = new(DispatcherPriority.Normal);
            // 1/30 s, about 33 ms per tick.
            _uiUpdateThread.Interval = TimeSpan.FromSeconds(1.0 / 30);
            _uiUpdateThread.Tick += LiveLabelingTimerTick;

            NewLabelCommand = new DelegateCommand(ExecuteNewLabelCommand);
            // ObservesCanExecute re-queries the command whenever CanPaste raises a change, and
            // CanPaste is kept in step with the clipboard by RefClipboard_DataChanged.
            PasteLabelCommand = new DelegateCommand<object>(ExecutePasteLabelCommand).ObservesCanExecute(() => CanPaste);
            ShowOffsetToolCommand = new DelegateCommand(ShowOffsetTool);

            RefClipboard.DataChanged += RefClipboard_DataChanged;


            // Initial load with change events off; the undo context gets no entries for labels
            // read from disk.
            AddLabels(dataRepository.Read(), false);
            if (dataRepository is IStreamTrackRepository<TimeCoded<ILabelPrimitive>> streamRepository)
            {
                streamRepository.OnStreamData += Stream_OnStreamData;
                // Virtual label updates are only wired when the repository is also a stream
                // repository.
                if(dataRepository is IVirtualLabelRepository virtualRepository)
                {
                    virtualRepository.LabelUpdated += VirtualLabelRepository_LabelUpdated;
                }
            }

            // Called again here because the reset from AddLabels may have run before every label
            // was subscribed.
            UpdateTrackInterval();

            Timeline.PropertyChanged += TimelinePropertyChanged;
        }

        private void TimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a data-interval change can alter the "outside the data" check, so other
            // timeline properties are ignored.
            if (e.PropertyName != nameof(Timeline.DataInterval))
                return;
            UpdateErrorMessage();
        }

        private void VirtualLabelRepository_LabelUpdated(object sender, VirtualLabelUpdatedEventArgs e)
        {
            // Guards the upper bound only; an index at or past Count is ignored. Setting Start and
            // End goes through LabelPropertyChanged, which marks the track modified and recomputes
            // the interval.
            if(_labels.Count > e.IndexOfLabel)
            {
                if(_labels[e.IndexOfLabel] is EditableLabel label)
                {
                    label.Start = e.NewBegin;
                    label.End = e.NewEnd;
                }
            }
        }

        private void Stream_OnStreamData(object sender, ReadOnlyMemory<TimeCoded<ILabelPrimitive>> e)
        {
            foreach (TimeCoded<ILabelPrimitive> data in e.Span)
            {
                // IVirtualLabel is tested first, so a value that is both kinds is copied into a
                // new EditableLabel and marks the track modified. A plain ILabel is added as-is
                // and does not set the modified flags here.
                if (data.Value is IVirtualLabel virtualLabel)
                {
                    Add(virtualLabel.Text, virtualLabel.Start, virtualLabel.Duration, virtualLabel.Confidence, virtualLabel.Comment);
                }
                else if (data.Value is ILabel label)
                {
                    Add(label);
                }
            }
        }

        private void UpdateErrorMessage()
        {
            // When the payload file is missing, the message that is already set is kept and no
            // label checks run.
            if (_dataRepository.PayloadFileNotFound)
                return;
            // Initialize to null, set to string if error
            ErrorMessage = null;

            // With no labels, ErrorMessage stays null.
            if (_labels.Count == 0)
            {
                return;
            }

            // The two text checks exclude each other, so the StartsWith/EndsWith test only runs
            // when no text is null or blank.
            if (_labels.Any(x => string.IsNullOrWhiteSpace(x.Text)))
            {
                ErrorMessage += "One ore more labels have an empty label\n";
            }
            else if (_labels.Any(x => x.Text.StartsWith(" ") || x.Text.EndsWith(" ")))
            {
                ErrorMessage += "One ore more labels starts or ends with a white space\n";
            }

            // Label end <= label begin
            if (_labels.Any(x => x.Duration <= 0.0))
            {
                ErrorMessage += "One or more labels have a length that is zero or negative\n";
            }
            // Compared in seconds against the timeline's data interval; for example, a label
            // ending at 12 s with data ending at 10 s triggers this line.
            if (_labels.Any(x => x.Start < Timeline.DataInterval.Begin.TotalSeconds || x.End > Timeline.DataInterval.End.TotalSeconds))
            {
                ErrorMessage += "There are one or more labels partially outside the data\n";
            }

            // Appending to null yields just the new text; Trim removes the trailing newline, so
            // two problems read as two lines without an empty last line.
            if (ErrorMessage != null)
            {
                ErrorMessage = ErrorMessage.Trim();
            }
        }

        [DisplayName("Labels")]
        [Category("Labels")]
        public override ICollection<ILabel> Labels => _labels;


        public bool Remove(ILabel label)
        {
            // Only EditableLabel instances are removed; any other ILabel returns false and leaves
            // the collection and the flags unchanged.
            if (label is EditableLabel item)
            {
                var removed = Labels.Remove(item);

                if (removed)
                {
                    MetaModified = true;
                    PayloadModified = true;
                }

                return removed;
            }
            else return false;
        }


        public void StartLiveLabeling(string labelName, double startTime)
        {
            // Starts with zero duration and confidence 1; the timer then pushes End forward.
            _currentLiveLabel = new EditableLabel(
                    labelName,
                    startTime, 0d, 1d, null, this, Timeline,
                    Timeline.UndoRedoContext);
            _labels.Add(_currentLiveLabel);

            _uiUpdateThread.Start();
        }

        public void StopLiveLabeling(double endTime)
        {
            _uiUpdateThread.Stop();

            // Tolerates a stop without a matching start.
            if (_currentLiveLabel != null)
            {
                _currentLiveLabel.End = endTime;
            }
            _currentLiveLabel = null;
        }

        private void LiveLabelingTimerTick(object sender, EventArgs e)
        {
            // Each tick stretches the live label's end to the end of the timeline interval.
            _currentLiveLabel.End = Timeline.TimelineInterval.End.TotalSeconds;
        }

        private void LabelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // New labels get the property handler, so later edits mark the track modified
                    // and revalidate.
                    foreach (var item in e.NewItems)
                        if (item is EditableLabel label)
                            label.PropertyChanged += LabelPropertyChanged;
                    UpdateTrackInterval();
                    UpdateErrorMessage();
                    break;
                // Removed labels are unsubscribed, so edits through leftover references (for
                // example undo history) do not mark this track modified.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                        if (item is EditableLabel label)
                            label.PropertyChanged -= LabelPropertyChanged;
                    UpdateTrackInterval();
                    UpdateErrorMessage();
                    break;
                // NewItems and OldItems are null-checked because only the Replace branch guards
                // them.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                        foreach (var item in e.NewItems)
                            if (item is EditableLabel label)
                                label.PropertyChanged += LabelPropertyChanged;

                    if (e.OldItems != null)
                        foreach (var item in e.OldItems)
                            if (item is EditableLabel label)
                                label.PropertyChanged -= LabelPropertyChanged;

                    UpdateTrackInterval();
                    UpdateErrorMessage();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                // Move and Reset carry no per-item subscription work; AddLabels subscribes its
                // labels itself for this reason.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    UpdateTrackInterval();
                    UpdateErrorMessage();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void LabelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a label, not only Start and End, marks both metadata and
            // payload as modified.
            MetaModified = true;
            PayloadModified = true;

            if (sender is EditableLabel)
            {
                // Only timing changes can move the track extent, so other properties skip the
                // interval recompute.
                if (e.PropertyName == nameof(EditableLabel.End) || e.PropertyName == nameof(EditableLabel.Start))
                {
                    UpdateTrackInterval();
                }
            }

            UpdateErrorMessage();
        }

        public override void ScanPayload()
        {
            base.ScanPayload();

            // Taller track when the repository reports an error, same rule as the base
            // constructor.
            Height = RepositoryHasError ? 180 : 45;

            // Clears and reloads the labels after the base rescan has updated the repository
            // state.
            Labels.Clear();
            AddLabels(_dataRepository.Read());
        }

        private void UpdateTrackInterval()
        {
            // Starts from TimeInterval.Invalid, so an empty track yields Invalid. Otherwise it is
            // the union of each label's start and duration, for example labels (2 s, 3 s) and (10
            // s, 1 s) give the union of [2, 5] and [10, 11].
            TimeInterval interval = Labels.Aggregate(TimeInterval.Invalid, (ti, label) => ti.Union(new TimeInterval(label.Start, label.Duration)));

            if (_trackInterval != interval)
            {
                _trackInterval = interval;
                RaisePropertyChanged(nameof(TrackInterval));
            }
        }


        /// <summary>
        /// Adds each label through AddSuppressed and subscribes it directly. It then raises one
        /// reset so interval and errors are recomputed once, rather than once per label.
        /// </summary>
        private void AddLabels(Span<TimeCoded<ILabelPrimitive>> data, bool raiseChangeEvent = false)
        {
            foreach (var tc in data)
            {
                var label = new EditableLabel(
                    tc.Value.Text,
                    tc.Begin, tc.Duration, tc.Value.Confidence, tc.Value.Comment, this, Timeline,
                    Timeline.UndoRedoContext);
                label.PropertyChanged += LabelPropertyChanged;
                _labels.AddSuppressed(label, raiseChangeEvent);
            }
            _labels.RaiseReset();
        }

        /// <summary>
        /// Wraps the values in an EditableLabel owned by this track and its timeline's undo
        /// context, then goes through Add(ILabel), which also reports the creation.
        /// </summary>
        public void Add(string text, double start, double duration, double confidence, string comment )
        {
            Add(new EditableLabel(
                text,
                start, duration, confidence, comment, this, Timeline,
                Timeline.UndoRedoContext));
            MetaModified = true;
            PayloadModified = true;
        }

        public void Add(ILabel label)
        {
            // The collection raises Add, which subscribes the label and revalidates. This overload
            // sets no modified flags itself.
            Labels.Add(label);
            ReportEvent(label.Text);
        }

        ICollection<ILabel> ILabelTrack.Labels => Labels;

        void ShowOffsetTool()
        {
            MiveLia.Shell.Api.Services.Services.SystemDialogService.ShowDialog("MiveLia/Modules/LabelTrack/Dialogs/OffsetToolDialog", new DialogParameters
            {
                {"Track", this}
            }, null);
        }

        private void ExecuteNewLabelCommand()
        {
            var parameters = new DialogParameters
            {
                {"Track", this}
            };

            // A non-empty selection gives both start and duration. Otherwise only the mouse time
            // is passed as the start.
            if (Timeline.Selection.Length > TimeSpan.Zero)
            {
                parameters.Add("Start", Timeline.Selection.Begin.TotalSeconds);
                parameters.Add("Duration", Timeline.Selection.Length.TotalSeconds);
            }
            else
            {
                parameters.Add("Start", Timeline.MouseTime.TotalSeconds);
            }

            ContainerLocator.Current.Resolve<ISystemDialogService>()
                .ShowDialog("MiveLia/Modules/LabelTrack/Dialogs/NewLabelDialog", parameters, dialogResult =>
                {
                    // The dialog result is only used for the modified flags; any other button
                    // leaves them unchanged.
                    if (dialogResult.Result == ButtonResult.OK)
                    {
                        MetaModified = true;
                        PayloadModified = true;
                    }
                });
        }


        private void RefClipboard_DataChanged(object sender, EventArgs e)
        {
            // Paste is enabled only while the clipboard holds an EditableLabel.
            CanPaste = RefClipboard.GetDataObject() is EditableLabel;
        }

        private void ExecutePasteLabelCommand(object arg)
        {
            var clipboardData = RefClipboard.GetDataObject();
            if (clipboardData is EditableLabel data)
            {
                // A clone owned by this track, so the clipboard object is not shared. It is moved
                // to the mouse position, and the clone keeps its duration only if EditableLabel
                // preserves it when Start changes.
                data = (EditableLabel) data.Clone(this);
                data.Start = Timeline.MouseTime.TotalSeconds;
                Labels.Add(data);
                MetaModified = true;
                PayloadModified = true;
                ReportEvent(data.Text);
            }
        }

        public override void SavePayload()
        {
            // Each label is passed as its own primitive value, with its start and duration as the
            // time code.
            _dataRepository.ReplaceAll(Labels.Select(x => new TimeCoded<ILabelPrimitive>(x.Start, x.Duration, x)));
        }



        private void ReportEvent(string text)
        {
            try
            {
                // Analytics failures of any kind are swallowed, so adding a label never fails
                // because of reporting.
                _eventReportingService.ReportEvent(new LabelCreatedEvent(new LabelCreatedEventArgs(text)));
            }
            catch { }
        }




        public override void CreatePayload(ITrackEntity entity, ISessionFileContext context, params object[] args)
        {
            // Writes the current labels to a new CSV repository, which is disposed when the method
            // returns.
            using var repository = new CsvLabelFileRepository(entity, context);
            repository.CreatePayload(Labels.Select(x => new TimeCoded<ILabelPrimitive>(x.Start, x.Duration, x)), args);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Detaches only the DataInterval handler; the other subscriptions made in the
                // constructor are left in place.
                Timeline.PropertyChanged -= TimelinePropertyChanged;
            }
        }
    }
}
