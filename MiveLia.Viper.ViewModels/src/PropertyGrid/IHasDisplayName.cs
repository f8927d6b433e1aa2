/*
 * Implemented by items that supply their own display name to the grid.
 */
namespace MiveLia.Viper.ViewModels.PropertyGrid;

public interface IHasDisplayName
{
    string DisplayName { get; }
}
