/*
 * Represents one cell of the confusion-matrix grid, holding its display text, colour, style and
 * the observations behind it. Toggling selection pushes or removes those observations in the
 * owner's shared paginated collection, reloads the current page and refreshes the owner's total
 * count, so the owner's PaginatedObservations must exist before any cell is selected.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Brirotra.ConfusionMatrix;
using Prism.Commands;
using Prism.Mvvm;

namespace MiveLia.ConfusionMatrixControls.ViewModels
{
  public class CellViewModel : BindableBase
  {
    private readonly ConfusionMatrixViewModel _owner;

    public string Text { get; }
    public string HoverText { get; }
    public Color Color { get; }
    public CellStyle Style { get; }

    public IReadOnlyList<ConfusionSession> Observations { get; }
    public ICommand SelectCommand { get; }

    private bool _selected;
    public bool Selected
    {
      get { return _selected; }
      set
      {
        // The collection update below runs on every assignment, not only when SetProperty reports
        // a change.
        SetProperty(ref _selected, value);
        // Header and total cells carry null observations, so selecting them only reloads the page.
        if (Observations != null)
        {
          foreach (ConfusionSession session in Observations)
          {
            if (value)
            {
              _owner.PaginatedObservations.allItems.Add(session);
            }
            else
            {
              _owner.PaginatedObservations.allItems.Remove(session);
            }
          }
        }
        _owner.PaginatedObservations.LoadPage();
        // The count reflects the sessions of every selected cell together, not just this one.
        _owner.TotalObservationCount = _owner.PaginatedObservations.allItems.Count;
      }
    }

    public CellViewModel(ConfusionMatrixViewModel owner,
                         string text,
                         string hoverText,
                         CellStyle style,
                         Color color,
                         IReadOnlyList<ConfusionSession> observations)
    {
      _owner = owner;
      Text = text;
      Color = color;
      Style = style;
      HoverText = hoverText;
      Observations = observations;
      // The command flips Selected, which sends the change through the setter's collection update.
      SelectCommand = new DelegateCommand(() =>
      {
        Selected = !Selected;
      });
    }
  }
}
