/*
 * Combines a reactive list with its add and remove commands for a property grid. It also reports
 * each item's description and display name when the item supplies them.
 */
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.PropertiesTool.Api;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public record EditableReactiveCollection<T>(IReactiveList<T> Values, IReactiveCommand AddCommand, IReactiveCommand<T> RemoveCommand) : IDynamicPropertyStateProvider
{
    /// <summary>
    /// Gives null for items lacking IHasDescription; propertyName is not used.
    /// </summary>
    public string? GetPropertyDescription(IExtendedPropertyModel model, string propertyName)
        => model.Value is IHasDescription hasDescription ? hasDescription.Description : null;

    public string? GetPropertyDisplayName(IExtendedPropertyModel model, string propertyName)
        => model.Value is IHasDisplayName hasDisplayName ? hasDisplayName.DisplayName : null;
}
