/*
 * The handler raises LayoutRequested, answers per-node exclusion and input/output queries, and
 * receives a node-to-Point map through UpdatePositions.
 */
namespace Brirotra.GraphView.Api;

public interface ILayoutHandler
{
    bool IsNodeExcluded(INodeViewModel nodeViewModel);
    bool IsInputNode(INodeViewModel nodeViewModel);
    bool IsOutputNode(INodeViewModel nodeViewModel);
    void UpdatePositions(IReadOnlyDictionary<INodeViewModel, Point> positions);

    event Action LayoutRequested;
}
