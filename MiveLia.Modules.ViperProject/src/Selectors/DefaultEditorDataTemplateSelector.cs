/*
 * Uses the Shape template for raw Shape values and for option editors over Shape. Everything else,
 * including null, which matches only the discard arm, gets Fallback.
 */
using System.Windows;
using System.Windows.Controls;
using Brirotra;
using MiveLia.Viper.ViewModels.PropertyGrid;
using MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

namespace MiveLia.Modules.ViperProject.Selectors;

internal class DefaultEditorDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate Fallback { get; set; } = null!;
    public DataTemplate Shape { get; set; } = null!;

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        return item switch
        {
            Shape _ => Shape,
            ValueOptionPropertyEditorViewModel<Shape> _ => Shape,
            _ => Fallback,
        };
    }
}
