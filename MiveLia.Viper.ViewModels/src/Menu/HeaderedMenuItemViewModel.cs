/*
 * Base for menu items with a text header, icon and gesture text; the header follows an observable,
 * while the other two are fixed at construction.
 */
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

public class HeaderedMenuItemViewModel : MenuItemViewModelBase
{
	private readonly IReactiveOneWayBinding<string> header;

	public HeaderedMenuItemViewModel(
		IObservable<string> header,
		string icon,
		string inputGestureText)
	{
		this.header = CreateOneWayBinding(header, nameof(this.Header));
		Icon = icon;
		InputGestureText = inputGestureText;
	}

	public string Header => this.header.Value;
	public string Icon { get; }
	public string InputGestureText { get; }
}
