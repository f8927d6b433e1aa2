/*
 * Connector editor that carries only a value type and has no editable state, passing that type
 * straight to the base editor.
 */
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class EmptyConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    public EmptyConnectorValueEditorViewModel(ParameterValueType valueType)
        : base(valueType)
    {
    }
}
