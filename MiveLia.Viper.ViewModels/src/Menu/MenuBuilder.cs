/*
 * Fluent builder that collects menu item view models in call order. Every Add overload wraps
 * construction in a factory and hands it to the register delegate, which returns the item to
 * store, so the builder never builds items itself. String headers are wrapped in single-value
 * observables, so those headers never change. Submenus reuse the same register delegate through a
 * nested builder.
 */
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

internal class MenuBuilder
{
	/// <summary>
	/// Receives each item factory and returns the item to keep; the builder stores whatever comes
	/// back.
	/// </summary>
	private readonly Func<Func<MenuItemViewModelBase>, MenuItemViewModelBase> _register;
	private readonly List<MenuItemViewModelBase> _items = new();

	public MenuBuilder(Func<Func<MenuItemViewModelBase>, MenuItemViewModelBase> register)
	{
		_register = register;
	}

	public MenuBuilder AddSeparator()
	{
		return Add(() => new SeparatorMenuItemViewModel());
	}

	public MenuBuilder AddCommandItem(string header, string icon, string inputGestureText, System.Windows.Input.ICommand command)
	{
		return Add(() => new CommandMenuItemViewModel(Observable.Return(header), icon, inputGestureText, command));
	}

	/// <summary>
	/// Overloads without an inputGestureText argument pass null for it, and those without an icon
	/// also pass null for the icon.
	/// </summary>
	public MenuBuilder AddCommandItem(string header, string icon, Action onExecute, IObservable<bool>? canExecute = null)
	{
		return Add(() => new ReactiveCommandMenuItemViewModel(Observable.Return(header), icon, null, onExecute, canExecute));
	}

	public MenuBuilder AddCommandItem(string header, Action onExecute, IObservable<bool>? canExecute = null)
	{
		return Add(() => new ReactiveCommandMenuItemViewModel(Observable.Return(header), null, null, onExecute, canExecute));
	}

	public MenuBuilder AddCommandItem(string header, string icon, string inputGestureText, Action onExecute, IObservable<bool>? canExecute = null)
	{
		return Add(() => new ReactiveCommandMenuItemViewModel(Observable.Return(header), icon, inputGestureText, onExecute, canExecute));
	}

	public MenuBuilder AddCommandItem(IObservable<string> header, string icon, Action onExecute, IObservable<bool>? canExecute = null)
	{
		return Add(() => new ReactiveCommandMenuItemViewModel(header, icon, null, onExecute, canExecute));
	}

	public MenuBuilder AddCommandItem(IObservable<string> header, string icon, string inputGestureText, Action onExecute, IObservable<bool>? canExecute = null)
	{
		return Add(() => new ReactiveCommandMenuItemViewModel(header, icon, inputGestureText, onExecute, canExecute));
	}

	public MenuBuilder AddSubMenuItem(string header, Func<MenuBuilder, MenuBuilder> createItems, IObservable<bool>? isEnabled = null)
	{
		// The nested builder shares _register, and createItems runs inside the factory, so the
		// submenu is built only when the register delegate invokes that factory.
		return Add(() => new SubMenuItemViewModel(Observable.Return(header), null, isEnabled, createItems(new MenuBuilder(_register)).Items));
	}

	public MenuBuilder AddSubMenuItem(string header, IEnumerable<MenuItemViewModelBase> items, IObservable<bool>? isEnabled = null)
	{
		return Add(() => new SubMenuItemViewModel(Observable.Return(header), null, isEnabled, items));
	}

	public MenuBuilder AddCustomContentItem(ReactiveViewModel content)
	{
		return Add(() => new CustomContentMenuItemViewModel(content));
	}

	public MenuBuilder AddCheckableItem(string header, string icon, IObservable<bool> isChecked, Action<bool> onIsCheckedChanged, IObservable<bool>? isEnabled = null)
	{
		// A null isEnabled is passed through unchanged, and the checkable item turns it into a
		// constant true.
		return Add(() => new CheckableMenuItemViewModel(Observable.Return(header), icon, null, isEnabled, isChecked, onIsCheckedChanged));
	}

	public MenuBuilder Add(Func<MenuItemViewModelBase> create)
	{
		_items.Add(_register(create));
		return this;
	}

	/// <summary>
	/// Returns the live list rather than a copy, so items added later show up through it.
	/// </summary>
	public IEnumerable<MenuItemViewModelBase> Items => _items;
}
