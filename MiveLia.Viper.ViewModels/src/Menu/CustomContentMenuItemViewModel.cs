/*
 * Menu item that carries an arbitrary view model as its content instead of a header.
 */
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

public class CustomContentMenuItemViewModel : MenuItemViewModelBase
{
	public CustomContentMenuItemViewModel(ReactiveViewModel content)
	{
		Content = content;
	}

	public ReactiveViewModel Content { get; }
}
