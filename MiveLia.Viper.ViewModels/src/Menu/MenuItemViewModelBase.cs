/*
 * Common base for menu items, adding an init-only Tag that holds arbitrary caller data.
 */
using System.Reactive.Concurrency;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Menu;

public abstract class MenuItemViewModelBase : ReactiveViewModel
{
	protected MenuItemViewModelBase() : base(default(IScheduler))
	{
	}

	public object? Tag { get; init; }
}
