/*
 * Tests whether two connectors may be linked, then links the same pair.
 */
namespace Brirotra.GraphView.Api;

public interface IConnectHandler
{
    bool CanConnect(IConnectorViewModel connectorA, IConnectorViewModel connectorB);
    void Connect(IConnectorViewModel connectorA, IConnectorViewModel connectorB);
}
