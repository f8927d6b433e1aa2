/*
 * Selects or deselects one item or a list, clears all selection, and moves the selected items by a
 * Vector.
 */
using System.Collections.Generic;

namespace Brirotra.GraphView.Api;

public interface ISelectAndMoveHandler
{
    void Select(ISelectable selectable);
    void Select(IList<ISelectable> selectables);

    void Deselect(ISelectable selectable);
    void Deselect(IList<ISelectable> selectables);
    void DeselectAll();

    void MoveSelected(Vector delta);
}
