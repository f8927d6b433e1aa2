/*
 * Callback an item implements to react when it is selected.
 */
namespace MiveLia.Modules.SolutionExplorer.Api;

public interface ISelectable
{
    void OnSelected();
}
