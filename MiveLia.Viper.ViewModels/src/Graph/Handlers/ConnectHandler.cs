/*
 * Decides whether two connectors picked in the graph view may be joined, and if so dispatches a
 * message that adds the connection, always ordered from the output to the input.
 */
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using MiveLia.Viper.ViewModels.Graph.Connectors;

namespace MiveLia.Viper.ViewModels.Graph.Handlers {

    public class ConnectHandler : IConnectHandler {
        
        private readonly Action<Message> dispatch;

        public ConnectHandler(Action<Message> dispatch) {
            this.dispatch=dispatch;
        }

        /// <summary>
        /// Checks run in order and the first failure returns false: both ends must be
        /// ConnectorViewModel, share a ValueType, sit on different nodes, be one input and one
        /// output, and not already be linked. For example, an output and an input of matching type
        /// that are both on node 7 fail the node check.
        /// </summary>
        public bool CanConnect(IConnectorViewModel connectorA, IConnectorViewModel connectorB) {
            if(connectorA is not ConnectorViewModel a || connectorB is not ConnectorViewModel b)
                return false;

            if(a.ValueType!=b.ValueType) 
                return false;

            // Prevent self connections
            if(a.Id.NodeId==b.Id.NodeId)
                return false;
            
            // Only allow connections between an output and an input.
            if(connectorA is OutputConnectorViewModel && connectorB is OutputConnectorViewModel)
                return false;

            if(connectorA is InputConnectorViewModel && connectorB is InputConnectorViewModel)
                return false;

            // Don't allow duplicating a connection that already exists
            if(connectorA is InputConnectorViewModel inputA && inputA.SourceConnectorId==b.Id)
                return false;

            if(connectorB is InputConnectorViewModel inputB && inputB.SourceConnectorId==a.Id)
                return false;

            return true;
        }

        public void Connect(IConnectorViewModel connectorA, IConnectorViewModel connectorB) {
            // Either argument order is accepted; a pair that is not one output and one input
            // dispatches nothing.
            if(connectorA is OutputConnectorViewModel sourceA && connectorB is InputConnectorViewModel destB) {
                dispatch(new Message.AddConnectionToGraph(sourceA.Id, destB.Id));
            }
            else if(connectorB is OutputConnectorViewModel sourceB && connectorA is InputConnectorViewModel destA) {
                dispatch(new Message.AddConnectionToGraph(sourceB.Id, destA.Id));
            }
        }
    }
}
