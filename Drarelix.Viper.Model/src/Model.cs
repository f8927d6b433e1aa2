/*
 * Records identify each command by assembly, class and method-name strings, and context menu items
 * and the events record bundle such commands by value.
 */
using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

public record UiCommand(string AssemblyName, string ClassName, string ExecuteMethodName, string CanExecuteMethodName);

public record UiContextMenuItem(string DisplayName, UiCommand Command);

public record UiEvents(IImmutableList<UiContextMenuItem> NodeContextMenuItems, UiCommand OpenNodeCommand, UpdateUiHandler UpdateUiHandler);
