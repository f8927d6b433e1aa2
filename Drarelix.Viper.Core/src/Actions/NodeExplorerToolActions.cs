/*
 * Provides a context extension that opens the node explorer tool window by delegating to
 * OpenNodeExplorer.
 */
using GalnoZo.Embryo.Core;

namespace Drarelix.Viper.Core.Actions;

public static class NodeExplorerToolActions
{
		public static ActionContext<Model.State, Command> OpenNodeExplorerToolWindow(
				this ActionContext<Model.State, Command> context)
		{
				return context.OpenNodeExplorer();
		}
}
