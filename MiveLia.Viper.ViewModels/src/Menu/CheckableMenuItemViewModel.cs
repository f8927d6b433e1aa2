/*
 * Menu item with a check state: IsEnabled follows an observable one way, while IsChecked reads
 * from an observable and passes writes to a callback through a two-way binding.
 */
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

public class CheckableMenuItemViewModel : HeaderedMenuItemViewModel
{
	private readonly IReactiveOneWayBinding<bool> isEnabled;
	private readonly IReactiveTwoWayBinding<bool> isChecked;

	public CheckableMenuItemViewModel(
		IObservable<string> header,
		string icon,
		string inputGestureText,
		IObservable<bool> isEnabled,
		IObservable<bool> isChecked,
		Action<bool> onIsCheckedChanged) : base(header, icon, inputGestureText)
	{
		// A null isEnabled becomes a constant true, which keeps the item enabled.
		this.isEnabled = CreateOneWayBinding(isEnabled ?? Observable.Return(true), nameof(this.IsEnabled));
		this.isChecked = CreateTwoWayBinding(isChecked, onIsCheckedChanged, nameof(this.IsChecked));
	}

	public bool IsEnabled => this.isEnabled.Value;
	public bool IsChecked
	{
		get => this.isChecked.Value;
		set => this.isChecked.Value = value;
	}
}
