/*
 * Common base for connector value editors. It only records the parameter value type that each
 * subclass passes to its constructor.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public abstract class ConnectorValueEditorViewModel : ReactiveViewModel
{
    protected ConnectorValueEditorViewModel(ParameterValueType valueType)
    {
        ValueType = valueType;
    }

    public ParameterValueType ValueType { get; }
}
