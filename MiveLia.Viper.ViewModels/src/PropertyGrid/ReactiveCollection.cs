/*
 * A reactive list with no add or remove commands. It reports item descriptions and display names
 * the same way as EditableReactiveCollection and returns null when an item lacks them.
 */
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.PropertiesTool.Api;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public record ReactiveCollection<T>(IReactiveList<T> Values) : IDynamicPropertyStateProvider
{
    public string? GetPropertyDescription(IExtendedPropertyModel model, string propertyName)
        => model.Value is IHasDescription hasDescription ? hasDescription.Description : null;

    public string? GetPropertyDisplayName(IExtendedPropertyModel model, string propertyName)
        => model.Value is IHasDisplayName hasDisplayName ? hasDisplayName.DisplayName : null;
}
