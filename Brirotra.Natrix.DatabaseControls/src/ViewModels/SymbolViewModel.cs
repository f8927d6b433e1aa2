/*
 * Represents one label symbol in a statistics table. RefreshAggregates builds its per-set cells
 * from session and set histograms keyed by the symbol text. Id 0 is treated as the unlabeled
 * remainder: its length is data length minus label length, and its Id is reported as locked.
 * Changing Id validates the project and marks it modified. Weight is checked through
 * IDataErrorInfo.
 */
using System;
using System.Collections.Generic;
using Brirotra.Natrix.DatabaseControls.ViewModels.Collections;
using Brirotra.Natrix.Project;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels;

public class SymbolViewModel : BindableBase, System.ComponentModel.IDataErrorInfo
{
    private int _id;
    private SymbolCellViewModel[] _cells;
    private double _weight;
    private int _totalCount;
    private TimeSpan _totalLength;
    private readonly IProject _project;

    public string Text { get; }

    public int Id
    {
        get => _id;
        set
        {
            // Validation and the modified flag run only when the Id really changes. The
            // constructor writes _id directly, so building a symbol does neither.
            if (SetProperty(ref _id, value))
            {
                _project.ValidateProject();
                _project.SetModified();
            }
        }
    }

    public double Weight => _weight;

    public int TotalCount
    {
        get => _totalCount;
        set => SetProperty(ref _totalCount, value);
    }

    public TimeSpan TotalLength
    {
        get => _totalLength;
        set => SetProperty(ref _totalLength, value);
    }

    public bool IdIsLocked => Id == 0;

    public SymbolCellViewModel[] Cells
    {
        get => _cells;
        set => SetProperty(ref _cells, value);
    }

    public SymbolViewModel(string text, int id, double weight, IProject project)
    {
        _project = project;
        _id = id;
        _weight = weight;
        Text = text;
        TotalCount = 0;
        TotalLength = TimeSpan.Zero;
    }

    public void RefreshAggregates(IEnumerable<SetViewModel> sets, SessionCollection sessions)
    {
        // Example: sessions with 100 s of data and 60 s labeled give a total of 40 s. A set with
        // 30 s of data and 20 s labeled then gets a 10 s cell and a fraction of 0.25. Counts stay
        // zero for this row.
        if (Id == 0)
        {
            var otherCells = new List<SymbolCellViewModel>();
            TimeSpan totalLabelLength = sessions.DataLength - sessions.LabelLength;
            foreach (var set in sets)
            {
                var otherLabelLength = set.DataLength - set.LabelLength;
                otherCells.Add(new SymbolCellViewModel(set, 0, 0, otherLabelLength, totalLabelLength.TotalSeconds == 0 ? 0.0 : otherLabelLength.TotalSeconds / totalLabelLength.TotalSeconds));
            }
            this.TotalCount = 0;
            this.Cells = otherCells.ToArray();
            this.TotalLength = totalLabelLength;
        }
        else
        {
            // For a symbol missing from the histogram the out value stays null, so totals fall
            // back to zero count and zero length.
            sessions.Histogram.TryGetValue(Text, out var sessionsHistogram);
            this.TotalCount = sessionsHistogram?.Count ?? 0;
            this.TotalLength = sessionsHistogram?.Length ?? TimeSpan.Zero;

            var cells = new List<SymbolCellViewModel>();
            foreach (var set in sets)
            {
                set.Histogram.TryGetValue(Text, out var setHistogram);

                int setSymbolCount = setHistogram?.Count ?? 0;
                double setSymbolLength = setHistogram?.Length.TotalSeconds ?? 0.0;

                // These are fractions, not percentages out of 100: a set holding 2 of 8
                // observations gets 0.25. A zero total gives 0.0 instead of dividing by zero.
                double countPercentage = this.TotalCount == 0 ? 0.0 : (double)setSymbolCount / (double)this.TotalCount;
                double lengthPercentage = this.TotalLength.TotalSeconds == 0 ? 0.0 : setSymbolLength / this.TotalLength.TotalSeconds;
                cells.Add(new SymbolCellViewModel(set, setSymbolCount, countPercentage, TimeSpan.FromSeconds(setSymbolLength), lengthPercentage));
            }
            Cells = cells.ToArray();
        }
    }
    #region IDataErrorInfo

    /// <summary>
    /// Only Weight is validated, and it must be positive; an empty string means no error.
    /// </summary>
    public string this[string columnName] => columnName is nameof(Weight) && Weight <= 0.0 ? "Weight must be greater than zero" : "";

    public string Error { get; }

    #endregion IDataErrorInfo
}
