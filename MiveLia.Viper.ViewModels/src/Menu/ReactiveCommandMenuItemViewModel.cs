/*
 * Menu item that wraps an action in a command and exposes its enabled state from an observable.
 */
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

public class ReactiveCommandMenuItemViewModel : HeaderedMenuItemViewModel
{
	private readonly IReactiveOneWayBinding<bool> isEnabled;

	public ReactiveCommandMenuItemViewModel(
		IObservable<string> header,
		string icon,
		string inputGestureText,
		Action onExecute,
		IObservable<bool>? canExecute = null) : base(header, icon, inputGestureText)
	{
		Command = BindCommand(onExecute);
		// With no canExecute observable, IsEnabled is bound to a constant true, so the item stays
		// enabled.
		this.isEnabled = CreateOneWayBinding(
			canExecute ?? Observable.Return(true),
			nameof(this.IsEnabled));
	}

	public System.Windows.Input.ICommand Command { get; }
	public bool IsEnabled => this.isEnabled.Value;
}
