/*
 * Headered menu item that holds child items and an enabled state, and never has gesture text.
 */
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

public class SubMenuItemViewModel : HeaderedMenuItemViewModel
{
	private readonly IReactiveOneWayBinding<bool> isEnabled;

	public SubMenuItemViewModel(
		IObservable<string> header,
		string icon,
		IObservable<bool> isEnabled,
		IEnumerable<MenuItemViewModelBase> subMenu) : base(header, icon, null)
	{
		// A null isEnabled becomes a constant true, and the child sequence is stored as given
		// rather than copied.
		this.isEnabled = CreateOneWayBinding(isEnabled ?? Observable.Return(true), nameof(this.IsEnabled));
		SubMenu = subMenu;
	}

	public bool IsEnabled => this.isEnabled.Value;
	public IEnumerable<MenuItemViewModelBase> SubMenu { get; }
}
