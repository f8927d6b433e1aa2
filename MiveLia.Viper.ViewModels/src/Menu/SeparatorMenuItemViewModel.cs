/*
 * Menu item with no data that stands for a separator line.
 */
namespace MiveLia.Viper.ViewModels.Menu;

public class SeparatorMenuItemViewModel : MenuItemViewModelBase
{
}
