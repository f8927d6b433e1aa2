/*
 * Represents one label on a label track as a view model. Text, start, duration, confidence and
 * comment are each held in an undoable property bound to a shared undo/redo context, so each edit
 * becomes an undoable step whose description carries the track's name. End is not stored: it is
 * derived from Start plus Duration, and setting End rewrites Duration. Changes to start and end,
 * and deletion, are reported to an analytics service. Commands created in the constructor delete
 * the label, copy or cut it to a clipboard, open a properties dialog, or stretch it to the nearest
 * neighbour or timeline bound.
 */
using System;
using System.Windows.Input;
using MiveLia.Modules.Analytics.Api;
using AnalyticsEventArgs = MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.UndoRedo;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.ViewModels
{
    class EditableLabel : BindableBase, IRaisePropertyChanged, ILabel
    {
        private readonly UndoableProperty<string> _comment;
        private readonly UndoableProperty<double> _confidence;
        private readonly UndoableProperty<double> _duration;
        private readonly UndoableProperty<double> _start;
        private readonly UndoableProperty<string> _text;
        private readonly ITimelineViewModel _timeline;
        private ILabelTrack _track;
        private readonly IEventReportingService _eventReportingService;

        public ITimelineViewModel Timeline => _timeline;

        public ICommand DeleteCommand { get; }

        public ICommand CopyCommand { get; }

        public ICommand CutCommand { get; }

        public ICommand ShowPropertiesCommand { get; }

        public ICommand ExtendToLeftCommand { get; }

        public ICommand ExtendToRightCommand { get; }

        public EditableLabel(string text, double start, double duration, double confidence, string comment, ILabelTrack track,
            ITimelineViewModel timeline, IUndoRedoContext context)
        {
            _track = track;
            _timeline = timeline;
            // The descriptions are lambdas, so Track.Name is read each time an action is
            // described, not once here; a later change of Track shows in later descriptions.
            _text = new UndoableProperty<string>(this, context, nameof(Text),
                (() => $"[{Track.Name}] Label text changed", ActionType.Modify), text);
            _start = new UndoableProperty<double>(this, context, nameof(Start),
                (() => $"[{Track.Name}] Label moved", ActionType.Modify), start);
            _duration = new UndoableProperty<double>(this, context, nameof(Duration),
                (() => $"[{Track.Name}] Label duration changed", ActionType.Modify), duration);
            _confidence = new UndoableProperty<double>(this, context, nameof(Confidence),
                (() => $"[{Track.Name}] Label confidence changed", ActionType.Modify), confidence);
            _comment = new UndoableProperty<string>(this, context, nameof(Comment),
                (() => $"[{Track.Name}] Label comment changed", ActionType.Modify), comment);
            // The service comes from the global container, so the container must be set up before
            // any label is constructed.
            _eventReportingService = ContainerLocator.Container.Resolve<IEventReportingService>();

            DeleteCommand = new DelegateCommand(ExecuteDeleteCommand);
            CopyCommand = new DelegateCommand(ExecuteCopyToClipboardCommand);
            CutCommand = new DelegateCommand(ExecuteCutToClipboardCommand);
            ShowPropertiesCommand = new DelegateCommand(ExecuteShowPropertiesDialogCommand);
            ExtendToLeftCommand = new DelegateCommand(ExecuteExtendToLeftCommand);
            ExtendToRightCommand = new DelegateCommand(ExecuteExtendToRightCommand);
        }

        private void ExecuteExtendToRightCommand()
        {
            // The limit starts at the timeline end and drops to the nearest start of another label
            // beginning at or after this End. For example, with End 5, other labels starting at 7
            // and 9, and a timeline end of 20, the label extends to 7. Labels that overlap this
            // one are skipped.
            var maxNewEnd = _timeline.TimelineInterval.End.TotalSeconds;
            foreach (var label in _track.Labels)
            {
                if (label == this) continue;
                if (label.Start >= End && maxNewEnd >= label.Start)
                    maxNewEnd = label.Start;
            }

            // This goes through the End setter, so the change is undoable and reported; a limit
            // equal to End changes nothing.
            End = maxNewEnd;
        }

        private void ExecuteExtendToLeftCommand()
        {
            //Keep the label in the same place, but resize it to the end of the last label in the track to the left of this one

            var maxNewStart = _timeline.TimelineInterval.Begin.TotalSeconds;
            // Assigning Start alone keeps Duration and so moves End. With Start 4 and Duration 2
            // (End 6) and a neighbour ending at 1, Start becomes 1 and End drops to 3. Reassigning
            // the saved End then sets Duration to 5.
            var endPosition = End; //Keep the end position the same

            foreach (var label in _track.Labels)
            {
                if (label == this) continue;
                // This mirrors the right-side search: take the greatest end among other labels
                // that finish at or before this Start, with the timeline begin as the lowest
                // value.
                if (label.End <= Start && maxNewStart <= label.End)
                    maxNewStart = label.End;
            }

            Start = maxNewStart;
            End = endPosition;
        }

        /// <summary>
        /// The clone joins this label's undo context, but takes the timeline from the target track.
        /// </summary>
        public ILabel Clone(IEditableLabelTrack track) => new EditableLabel(Text, Start, Duration, Confidence, Comment,
                track, track.Timeline, _text.Context);

        public void ShowPropertiesDialog()
        {
            var dialogs = ContainerLocator.Current.Resolve<ISystemDialogService>();
            // The dialog receives this label under the key "Label". The callback ignores the
            // dialog result.
            dialogs.ShowDialog("MiveLia/Modules/LabelTrack/Dialogs/LabelPropertiesDialog", new DialogParameters
                    {
                        { "Label", this }
                    },
                (Action<IDialogResult>)delegate
                {
                    return;
                });
        }

        /// <summary>
        /// The explicit implementation exposes the protected base method only through
        /// IRaisePropertyChanged; each undoable property is given this label in the constructor.
        /// </summary>
        void IRaisePropertyChanged.RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        private void ExecuteShowPropertiesDialogCommand()
        {
            ShowPropertiesDialog();
        }

        private void ExecuteCutToClipboardCommand()
        {
            // Cut puts the label object itself on the clipboard, then deletes it through the same
            // path as the Delete command.
            RefClipboard.SetDataObject(this);
            ExecuteDeleteCommand();
        }

        private void ExecuteCopyToClipboardCommand()
        {
            RefClipboard.SetDataObject(this);
        }

        private void ExecuteDeleteCommand()
        {
            Delete();
        }

        public override string ToString() => Text;
        public ILabelTrack Track { get => _track; set => SetProperty(ref _track, value); }
        public void Select()
        {
            _timeline.ActiveLabel = this;
            // The viewport is moved to begin at the label's start and keeps its current length.
            _timeline.Viewport = new Brirotra.TimeInterval(Start, _timeline.Viewport.Length.TotalSeconds);
        }

        public string Text { get => _text.GetValue(); set => _text.SetValue(value); }
        public double Start
        {
            get => _start.GetValue();
            set
            {
                // The comparison uses the stored value before it is replaced. An equal value
                // reports nothing.
                if (value < _start.GetValue())
                {
                    ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelStartExtended);
                }
                else if (value > _start.GetValue())
                {
                    ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelStartShortened);
                }
                _start.SetValue(value);
            }
        }
        public double End
        {
            get => Start + Duration;
            set
            {
                // The comparison uses the current End. The new End minus Start goes to Duration,
                // whose checks then apply. With Start 2, setting End to 1 gives Duration -1, which
                // is ignored.
                if (value < End)
                {
                    ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelEndShortened);
                }
                else if (value > End)
                {
                    ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelEndExtended);
                }
                Duration = value - Start;
            }
        }

        public double Duration
        {
            get => _duration.GetValue();
            set
            {
                // A zero or negative duration is dropped silently, so this setter never shortens a
                // label to nothing.
                if (value <= 0)
                    return;

                // Comparing against End still uses the old duration here, because the stored value
                // changes only below. The End notification is raised after the new
                // value is stored.
                if (value + Start != End)
                {
                    if (value + Start < End)
                    {
                        ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelEndShortened);
                    }
                    else if (value + Start > End)
                    {
                        ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelEndExtended);
                    }
                }

                // End depends on Duration but has no backing field, so its change notification is
                // raised here, only when SetValue returns true.
                if (_duration.SetValue(value))
                    RaisePropertyChanged(nameof(End));
            }
        }

        public double Confidence { get => _confidence.GetValue(); set => _confidence.SetValue(value); }
        public string Comment { get => _comment.GetValue(); set => _comment.SetValue(value); }
        public void Delete()
        {
            // A label whose track is not editable cannot be deleted, and no event is reported.
            if (Track is not IEditableLabelTrack editableLabelTrack)
                return;

            editableLabelTrack.Remove(this);

            ReportEvent(AnalyticsEventArgs.TypeOfLabelModification.LabelDeleted);
        }

        /// <summary>
        /// The label text is read when the event is built. Any exception from reporting is
        /// swallowed, so analytics never interrupts an edit or a deletion.
        /// </summary>
        private void ReportEvent(AnalyticsEventArgs.TypeOfLabelModification typeOfLabelModification)
        {
            try
            {
                _eventReportingService.ReportEvent(new Modules.Analytics.Api.Events.LabelModifiedEvent(new AnalyticsEventArgs.LabelModifiedEventArgs(Text, typeOfLabelModification)));
            }
            catch { }
        }
    }
}
