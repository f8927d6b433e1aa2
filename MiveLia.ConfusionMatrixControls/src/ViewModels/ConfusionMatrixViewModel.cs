/*
 * Turns a ConfusionMatrix model into a flat, row-by-row list of grid cells plus per-class view
 * models and summary figures. LoadModel is the only builder; changing DisplayUnit reruns it on the
 * stored model so every cell's text is reformatted. FormatValue reads the _totalSum, _columnSum
 * and _normalizedisplay fields, which LoadModel sets just before each call, so the order of those
 * assignments matters. Cells feed their observations into the shared PaginatedObservations, and
 * LoadModel restores the previous selection by cell index after each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Brirotra.ConfusionMatrix;
using Brirotra.Logger;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Mvvm;

namespace MiveLia.ConfusionMatrixControls.ViewModels
{
  public enum DisplayUnit
  {
    RealNumber,
    Time,
    Percentage,
    Normalize,
  }

  public enum CellStyle
  {
    Header,
    Value,
  }

  public class ConfusionMatrixViewModel : BindableBase
  {
    private string _name;
    private DisplayUnit _displayUnit;
    private ConfusionMatrix _model;
    /// <summary>
    /// Number of cells per grid row: corner or class header, one per class, then the total column;
    /// three classes give 5 per row and 25 cells in all.
    /// </summary>
    private int _cellDisplayCount;
    private IReadOnlyList<CellViewModel> _matrixCells;
    private IReadOnlyList<ClassViewModel> _classes;

    private double _totalSum;
    /// <summary>
    /// Scratch value for FormatValue in Normalize mode, updated to the current column's sum before
    /// each column cell is formatted.
    /// </summary>
    private double _columnSum;

    private double _accuracy;
    private double _f1Score;
    private PaginatedCollection<ConfusionSession> paginatedObservations;
    private int _totalObservationCount;
    private int _paginationCount;

    public ICommand NavigateConfusionMatrixDocumentationCommand { get; }

    public string Name
    {
      get { return _name; }
      set { SetProperty(ref _name, value); }
    }

    public DisplayUnit DisplayUnit
    {
      get { return _displayUnit; }
      set { SetProperty(ref _displayUnit, value, OnDisplayUnitChanged); }
    }

    public int CellDisplayCount
    {
      get { return _cellDisplayCount; }
      set { SetProperty(ref _cellDisplayCount, value); }
    }

    public IReadOnlyList<CellViewModel> Cells
    {
      get { return _matrixCells; }
      private set { SetProperty(ref _matrixCells, value); }
    }

    public IReadOnlyList<ClassViewModel> Classes
    {
      get { return _classes; }
      private set { SetProperty(ref _classes, value); }
    }

    public double Accuracy
    {
      get { return _accuracy; }
      private set { SetProperty(ref _accuracy, value); }
    }

    public double F1Score
    {
      get { return _f1Score; }
      private set { SetProperty(ref _f1Score, value); }
    }

    public PaginatedCollection<ConfusionSession> PaginatedObservations
    {
      get { return paginatedObservations; }
      set { SetProperty(ref paginatedObservations, value); }
    }

    public int TotalObservationCount
    {
      get { return _totalObservationCount; }
      set { SetProperty(ref _totalObservationCount, value); }
    }

    public int PaginationCount
    {
      get { return _paginationCount; }
      set
      {
        SetProperty(ref _paginationCount, value);
        // PaginatedObservations must already exist here; the constructor creates it so this setter
        // can push the page size and reload.
        PaginatedObservations.itemsPerPage = _paginationCount;
        PaginatedObservations.LoadPage();
      }
    }

    /// <summary>
    /// When false, Normalize mode prints "-" instead of a ratio; CellAddRowSum clears it around one
    /// call and restores it.
    /// </summary>
    bool _normalizedisplay = true;
    public ConfusionMatrixViewModel()
    {
      _displayUnit = DisplayUnit.Percentage;
      PaginatedObservations = new PaginatedCollection<ConfusionSession>(10);
      // Written to the field directly so the initial size of 10 matches the collection without
      // triggering a page reload.
      _paginationCount = 10;
      NavigateConfusionMatrixDocumentationCommand = new DelegateCommand(NavigateConfusionMatrixDocumentation);
    }

    private void OnDisplayUnitChanged()
    {
      // Before any model is loaded a unit change is only stored and is applied by the first
      // LoadModel.
      if (_model != null)
      {
        LoadModel(_model);
      }
    }

    /// <summary>
    /// Row sums and the grand total have no single column to normalize against, so in Normalize
    /// mode they show "-"; other modes format them normally.
    /// </summary>
    private string CellAddRowSum(double value)
    {
      _normalizedisplay = false;
      string returnvalue = FormatValue(value);
      _normalizedisplay = true;
      return returnvalue;

    }

    public void LoadModel(ConfusionMatrix model)
    {
      _model = model;
      _totalSum = model.TotalSum;
      // Class statistics always use three decimals in the invariant culture, regardless of
      // DisplayUnit.
      List<ClassViewModel> classes =
          new List<ClassViewModel>(model.Classes.Select(x =>

              new ClassViewModel(x, value => value.ToString("0.000", CultureInfo.InvariantCulture))));

      // Get selected state of all cells
      HashSet<int> selected = new HashSet<int>();
      // Selection is captured by index, which points to the same grid position after rebuilding as
      // long as the class count is unchanged.
      if (Cells != null)
      {
        for (int i = 0; i < Cells.Count; i++)
        {
          if (Cells[i].Selected)
          {
            selected.Add(i);
          }
        }
      }

      List<CellViewModel> cells = new List<CellViewModel>(model.Classes.Count);
      // Write cells to array
      cells.Add(new CellViewModel(this, "", null,
                             CellStyle.Header, Colors.Transparent, null));
      foreach (ConfusionMatrixClass item in model.Classes)
      {
        cells.Add(new CellViewModel(this, item.Class, null,
                               CellStyle.Header, Colors.Transparent, null));
      }
      cells.Add(new CellViewModel(this, "Total", null,
                             CellStyle.Header, Colors.Transparent, null));

      for (int i = 0; i < model.Classes.Count; i++)
      {
        cells.Add(new CellViewModel(this, model.Classes[i].Class, null, CellStyle.Header, Colors.Transparent, null));
        for (int j = 0; j < model.Classes.Count; j++)
        {
          ConfusionMatrixCell item = model[i, j];
          // Setting the column sum here makes Normalize divide by column j; a score of 8 in a
          // column summing to 40 gives 0.2, shown as a two-decimal percentage.
          _columnSum = model.ColumnSum[j];
          // Diagonal cells are semi-transparent green; off-diagonal cells scale the red byte as
          // normalized score times 220 plus 35, so a normalized score of 0.5 gives 145.
          Color color = i == j
              ? Color.FromArgb(128, 0, 255, 0)
              : Color.FromArgb(200, (byte)(model.NormalizeValue(item.Score) * (255 - 35) + 35), 35, 35);
          string hoverText = $"{item.Observations.Count} observations, average of {item.Score / item.Observations.Count:0.000}";
          cells.Add(new CellViewModel(this, FormatValue(item.Score), hoverText, CellStyle.Value,
                                 color, item.Observations));
        }
        cells.Add(new CellViewModel(this, CellAddRowSum(model.RowSum[i]), null, CellStyle.Header,
                               Colors.Transparent, null));
      }
      cells.Add(new CellViewModel(this, "Total", null, CellStyle.Header,
                             Colors.Transparent, null));
      for (int i = 0; i < model.Classes.Count; i++)
      {
        // Each column total is divided by its own sum in Normalize mode, so it shows 100.00 %
        // whenever the sum is non-zero.
        _columnSum = model.ColumnSum[i];
        cells.Add(new CellViewModel(this, FormatValue(model.ColumnSum[i]), null,
                               CellStyle.Header, Colors.Transparent, null));
      }
      // The grand total is prefixed with Σ and, like the row sums, shows "-" in Normalize mode.
      cells.Add(new CellViewModel(this, $"Σ{CellAddRowSum(model.TotalSum)}", null,
                             CellStyle.Header, Colors.Transparent, null));

      for (int i = 0; i < model.Classes.Count; i++)
      {
        // Predicted size comes from row sums and actual size from column sums, each as a share of
        // the matrix total.
        classes[i].PredictedSizeFactor = model.RowSum[i] / _totalSum;
        classes[i].ActualSizeFactor = model.ColumnSum[i] / _totalSum;
      }

      Cells = cells;

      // With an earlier selection, the observation list is replaced and the count reset, then
      // re-selecting cells at the same indices refills both through each cell's Selected setter;
      // with no selection the old collection is kept.
      if (selected.Count > 0)
      {
        PaginatedObservations = new PaginatedCollection<ConfusionSession>(_paginationCount);
        TotalObservationCount = 0;
        for (int i = 0; i < Cells.Count; i++)
        {
          if (selected.Contains(i))
          {
            Cells[i].Selected = true;
          }
        }
      }

      Classes = classes;

      // Two extra columns per row: the row header and the row total.
      CellDisplayCount = classes.Count + 2;

      Accuracy = model.Accuracy;
      F1Score = model.F1Score;
      Name = model.Name;
    }

    /// <summary>
    /// RealNumber falls through to three decimals; Time treats the value as seconds, so 90 becomes
    /// "0:01:30"; Percentage divides by the grand total; Normalize divides by the given column sum
    /// or else by _columnSum.
    /// </summary>
    public string FormatValue(double value, double? columnSum = null)
    {
      switch (DisplayUnit)
      {
        case DisplayUnit.RealNumber:
          break;
        case DisplayUnit.Time:
          return !double.IsNaN(value) ?
                    TimeSpan.FromSeconds(value).ToString("g", CultureInfo.InvariantCulture) :
                    "NaN";
        case DisplayUnit.Percentage:
          return (value / _totalSum).ToString("P2", CultureInfo.InvariantCulture);
        case DisplayUnit.Normalize:
          if (!_normalizedisplay)
          {
            return "-";
          }
          return (value / (columnSum ?? _columnSum)).ToString("P2", CultureInfo.InvariantCulture);
      }
      return value.ToString("0.000", CultureInfo.InvariantCulture);
    }

    public void UpdateModel(ConfusionMatrix model)
    {
    }


    private void NavigateConfusionMatrixDocumentation()
    {
      // A failure to open the browser is logged and not rethrown, so the command never fails the
      // caller.
      try
      {
        SystemBrowserHelper.OpenBrowser("https://docs.example/model-evaluation/evaluating-classification-model/model-evaluation-using-confusion-matrix");
      }
      catch (Exception)
      {
        AppLog.WriteError("App", $"Confusion Matrix documentation link is not accesible!");
      }
    }

  }
}
