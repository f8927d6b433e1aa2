/*
 * Presents a free-text label node whose text, width and height can be edited. Each value flows in
 * from the node stream through a two-way binding. Writing a property hands the new value to the
 * binding's callback, which dispatches a message carrying this node's id, so edits reach the model
 * only through dispatch.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Graph.Nodes {
    public class LabelListNodeViewModel : NodeViewModel {
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveTwoWayBinding<string> labelText;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveTwoWayBinding<double> width;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveTwoWayBinding<double> height;

        public LabelListNodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, IObservable<Node.LabelList> node, Action<Message> dispatch)
            : base(id, nodeContext, dispatch) {
            // The label list is joined into one string with Environment.NewLine, so labels A and B
            // show as A, a line break, then B. An edit dispatches the whole text at once, not
            // single labels.
            labelText = CreateTwoWayBinding(node.Select((Node.LabelList n) => string.Join(Environment.NewLine, n.Labels)), delegate(string v) {
                dispatch(new Message.SetLabelNodeLabelText(id, v));
            }, "LabelText");
            width = CreateTwoWayBinding(node.Select((Node.LabelList n) => n.Width), delegate(double v) {
                dispatch(new Message.SetLabelNodeWidth(id, v));
            }, "Width");
            height = CreateTwoWayBinding(node.Select((Node.LabelList n) => n.Height), delegate(double v) {
                dispatch(new Message.SetLabelNodeHeight(id, v));
            }, "Height");
        }

        public string LabelText {
            get {
                return labelText.Value;
            }
            // Sets the binding value rather than a field, which is what routes the edit to the
            // dispatching callback above.
            set {
                labelText.Value = value;
            }
        }

        public double Width {
            get {
                return width.Value;
            }
            set {
                width.Value = value;
            }
        }

        public double Height {
            get {
                return height.Value;
            }
            set {
                height.Value = value;
            }
        }

        /// <summary>
        /// Label nodes have no connectors, so the enumeration is empty.
        /// </summary>
        public override IEnumerable<Brirotra.GraphView.Api.IConnectorViewModel> GetAllConnectors() {
            yield break;
        }
    }
}
