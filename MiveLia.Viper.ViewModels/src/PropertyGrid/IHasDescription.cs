/*
 * Implemented by items that supply their own description to the grid.
 */
namespace MiveLia.Viper.ViewModels.PropertyGrid;

public interface IHasDescription
{
    string Description { get; }
}
