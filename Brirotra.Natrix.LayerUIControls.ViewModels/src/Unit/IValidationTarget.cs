namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;

/// <summary>
/// Owner of argument view models that revalidates them all when one of them changes.
/// </summary>
public interface IValidationTarget
{
    void Validate();
}
