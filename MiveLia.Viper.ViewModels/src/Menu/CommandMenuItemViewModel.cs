/*
 * Headered menu item that exposes a caller-supplied ICommand unchanged, keeping the header, icon
 * and gesture text handling from the base.
 */
using System.Windows.Input;

namespace MiveLia.Viper.ViewModels.Menu;

public class CommandMenuItemViewModel : HeaderedMenuItemViewModel
{
	public CommandMenuItemViewModel(
		IObservable<string> header,
		string icon,
		string inputGestureText,
		ICommand command) : base(header, icon, inputGestureText)
	{
		Command = command;
	}

	public ICommand Command { get; }
}
