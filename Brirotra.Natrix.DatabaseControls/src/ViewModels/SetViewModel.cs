/*
 * Groups sessions into a named set that keeps running totals of data length, label length, label
 * count and a symbol histogram. Add, Remove and Clear adjust these totals as membership changes,
 * and RecomputeAllAggregates rebuilds them from the current members. RemoveSessionFromDatabase
 * asks the user first and then marks the owning database modified. Property changes go through a
 * local SetProperty that raises the base class change event.
 */
using Brirotra.Natrix.Project;
using MiveLia.Shell.Api.Services;
using Prism.Dialogs;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    public class SetViewModel : ObservableHashSet<SessionViewModel>
    {
        #region Private fields
        private string _name;
        /// <summary>
        /// Get-only, so the histogram instance is never replaced; every update changes it in place,
        /// and anything holding it sees the new counts.
        /// </summary>
        public SymbolHistogram Histogram { get; }
        private double _targetSizeFactor;
        private TimeSpan _dataLength;
        private TimeSpan _labelLength;
        private int _numberOfLabels;
        private SymbolContract _symbolContract;
        private SymbolViewModel _selectedOneSymbol;
        private bool _hasTargetSizeFactor;
        private DatabaseViewModel _database;
        private double _oneTimeTargetSizeFactor;
        #endregion
        #region Public Props and Commands
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public double TargetSizeFactor
        {
            get => _targetSizeFactor;
            // A real change also marks the project modified through the database; setting the same
            // value does not.
            set => SetProperty(ref _targetSizeFactor, value, _database.SetProjectModified);
        }
        public double OneTimeTargetSizeFactor
        {
            get => _oneTimeTargetSizeFactor;
            set => SetProperty(ref _oneTimeTargetSizeFactor, value);
        }

        public bool HasTargetSizeFactor
        {
            get => _hasTargetSizeFactor;
            set => SetProperty(ref _hasTargetSizeFactor, value);
        }

        public SymbolContract SymbolContract
        {
            get => _symbolContract;
            set
            {
                // Any contract other than Unassigned turns the target size factor on, and this
                // runs even when the contract itself does not change.
                HasTargetSizeFactor = value != SymbolContract.Unassigned;
                SetProperty(ref _symbolContract, value);
            }
        }

        public SymbolViewModel SelectedOneSymbol
        {
            get => _selectedOneSymbol;
            set => SetProperty(ref _selectedOneSymbol, value);
        }

        public int NumberOfLabels
        {
            get => _numberOfLabels;
            private set => SetProperty(ref _numberOfLabels, value);
        }

        public TimeSpan DataLength
        {
            get => _dataLength;
            private set => SetProperty(ref _dataLength, value);
        }

        public TimeSpan LabelLength
        {
            get => _labelLength;
            private set => SetProperty(ref _labelLength, value);
        }
        #endregion 
        public SetViewModel(DatabaseViewModel database)
        {
            this._database = database;
            this.Histogram = new SymbolHistogram();
        }

        public void RemoveSessionFromDatabase(SessionViewModel session)
        {
            var systemDialogService = ContainerLocator.Current.Resolve<ISystemDialogService>();

            var confirmResult = systemDialogService.ShowWarningDialog(
                    "Do you want to remove session " + session.Name + "?",
                    MessageBoxButton.OKCancel
                );
            // Any result other than OK leaves the set unchanged.
            if (confirmResult.Result != ButtonResult.OK)
            {
                return;
            }

            try
            {
                Remove(session);
                // Direct children are removed too, because they share this set as owner; Remove
                // lowers the totals only for those actually present.
                foreach (var child in session.Children)
                {
                    Remove(child);
                }
                // Runs only when every removal succeeded; an exception skips it and is reported in
                // an error dialog instead.
                _database.SetModifiedAndUpdate();
            }
            catch (Exception e)
            {
                systemDialogService.ShowErrorDialog("Session couldn't be removed. " + e.Message);
            }

        }

        public override bool Add(SessionViewModel item)
        {
            // Null is rejected, and a duplicate returns false before the totals move, so each
            // member is counted once. For example, a set holding 60 s of data grows to 90 s when a
            // 30 s session is added.
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            if (Contains(item))
            {
                return false;
            }

            DataLength += item.DataLength;
            LabelLength += item.LabelLength;
            NumberOfLabels += item.NumberOfLabels;
            Histogram.Add(item.Histogram);

            return base.Add(item);
        }

        public override bool Remove(SessionViewModel item)
        {
            // Only a session that is in the set lowers the totals.
            if(item != null && Contains(item))
            {
                DataLength -= item.DataLength;
                LabelLength -= item.LabelLength;
                NumberOfLabels -= item.NumberOfLabels;
                Histogram.Remove(item.Histogram);
            }

            // The base removal runs in every case and reports whether anything was removed.
            return base.Remove(item);
        }

        public void RecomputeAllAggregates()
        {
            // Totals are summed into locals and written once at the end, so each property is
            // assigned only once.
            var newNumberOfLabels = 0;
            var newDataLength = TimeSpan.Zero;
            var newLabelLength = TimeSpan.Zero;
            var newHistogram = new SymbolHistogram();
            foreach (var session in this)
            {
                newHistogram.Add(session.Histogram);
                newNumberOfLabels += session.NumberOfLabels;
                newLabelLength += session.LabelLength;
                newDataLength += session.DataLength;
            }

            // The histogram is cleared and refilled instead of replaced, because the property is
            // get-only.
            Histogram.Clear();
            Histogram.Add(newHistogram);
            DataLength = newDataLength;
            LabelLength = newLabelLength;
            NumberOfLabels = newNumberOfLabels;
        }

        public override void Clear()
        {
            // Iterates a copy and subtracts each member's share, so the totals drop by exactly
            // what the members added before the base class empties the set.
            foreach (var session in this.ToArray())
            {
                if (session != null)
                {
                    DataLength -= session.DataLength;
                    LabelLength -= session.LabelLength;
                    NumberOfLabels -= session.NumberOfLabels;
                    Histogram.Remove(session.Histogram);
                }
            }

            base.Clear();
        }

        private bool SetProperty<T>(ref T storage, T value, Action onChanged = null, [CallerMemberName] string propertyName = null)
        {
            // Equal values leave storage alone and raise nothing. Otherwise onChanged runs before
            // PropertyChanged, so handlers already see its side effects.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;

            onChanged?.Invoke();
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public override string ToString()
        {
            // For a set named Train holding three sessions, this gives "Train (3 items)".
            return $"{Name} ({Count} items)";
        }
    }
}
