/*
 * Shows an API input node in a property grid. Each node field is projected from the observable
 * node stream into a reactive binding, and each edit becomes a message dispatched with the node
 * id. Unit name and description are read-only. Description, frequency, shape and parameter name
 * are two-way, and the value type gets its own child editor. Frequency uses a validated binding,
 * and its errors are exposed through both IDataErrorInfo and INotifyDataErrorInfo, whose members
 * forward to the inherited GetErrors, HasErrors and ErrorsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Drarelix.Viper.Core;
using static Drarelix.Viper.Model.Node;
using MiveLia.Modules.PropertiesTool.Api;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper;
using Brirotra;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class ApiInputNodePropertyGridViewModel : NodePropertyGridViewModel, INotifyDataErrorInfo, IDataErrorInfo
    {
        /// <summary>
        /// Validated through GetFrequencyErrors, so a negative frequency is reported as an error
        /// for the Frequency property.
        /// </summary>
        private readonly IReactiveTwoWayBinding<double> _frequencyBinding;
        /// <summary>
        /// One-way because the grid only displays the unit name; there is no setter and no message
        /// that changes it.
        /// </summary>
        private readonly IReactiveOneWayBinding<string> _unitNameBinding;
        private readonly IReactiveOneWayBinding<string> _unitDescriptionBinding;
        private readonly IReactiveTwoWayBinding<string> _descriptionBinding;
        private readonly IReactiveTwoWayBinding<Shape> _shapeBinding;
        private readonly IReactiveTwoWayBinding<string> _parameterNameBinding;

        public ApiInputNodePropertyGridViewModel(
            PropertyGridKey.Node key,
            IObservable<ApiInput> node,
            IObservable<bool> isReadOnly,
            Func<NodeViewModel> createNodeViewModel,
            Action<Message> dispatch) : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {

            // Each binding gets the nameof of the property that reads it, so renaming the property
            // keeps the pairing intact.
            this._unitNameBinding = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
            this._unitDescriptionBinding = CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(UnitDescription));
            this._descriptionBinding = CreateTwoWayBinding(
                node.Select(n => n.Description),
                v => dispatch(new Message.SetApiInputNodeDescription(key.NodeId, v)),
                nameof(Description));
            // The choices stream maps every node update to the full ImValueType enum list, so the
            // offered options never depend on the node; only the selection does.
            this.ValueType=AddChildViewModel(() => new ImValueTypeSelectionValueEditorViewModel(
                node.Select(n => n.ValueType),
                node.Select(n => (IEnumerable<Drarelix.Viper.Object.ImValueType>)Enum.GetValues<Drarelix.Viper.Object.ImValueType>()),
                v => dispatch(new Message.SetApiInputNodeValueType(key.NodeId, v))));
            // The error function is passed before the dispatch callback, linking
            // GetFrequencyErrors to this binding's value.
            this._frequencyBinding = CreateValidatedTwoWayBinding(
                node.Select(n => n.Frequency),
                GetFrequencyErrors,
                v => dispatch(new Message.SetApiInputNodeFrequency(key.NodeId, v)),
                nameof(Frequency));
            this._shapeBinding = CreateTwoWayBinding(
                node.Select(n => n.Shape),
                v => dispatch(new Message.SetApiInputNodeShape(key.NodeId, v)),
                nameof(Shape));
            this._parameterNameBinding = CreateTwoWayBinding(
                node.Select(n => n.SourceParameterName),
                v => dispatch(new Message.SetApiInputNodeParameterName(key.NodeId, v)),
                nameof(ParameterName));
        }

        [Category("Unit")]
        [DisplayName("Unit Name")]
        public string UnitName => this._unitNameBinding.Value;

        [Category("Unit")]
        [DisplayName("Unit Description")]
        public string UnitDescription => this._unitDescriptionBinding.Value;

        [Category("Node")]
        [DisplayName("Description")]
        public string Description
        {
            get => this._descriptionBinding.Value;
            set => this._descriptionBinding.Value = value;
        }

        [Category("Node")]
        [DisplayName("Type")]
        public ImValueTypeSelectionValueEditorViewModel ValueType { get; set; }

        [Category("Node")]
        [DisplayName("Frequency")]
        [Description("Frequency of the input data tensor (Hz), must be non negative")]
        public double Frequency
        {
            get => this._frequencyBinding.Value;
            set => this._frequencyBinding.Value = value;
        }

        [Category("Node")]
        [DisplayName("Shape")]
        public Shape Shape
        {
            get => this._shapeBinding.Value;
            set => this._shapeBinding.Value = value;
        }

        [Category("Node")]
        [DisplayName("Parameter Name")]
        [Description("Name of parameter in source code")]
        public string ParameterName
        {
            get => this._parameterNameBinding.Value;
            set => this._parameterNameBinding.Value = value;
        }

        /// <summary>
        /// Ranks unit name 1, unit description 2, enabled flag 3, user name 4 and description 5;
        /// Frequency, Shape, ParameterName, ValueType and any other property all get 100 and tie
        /// with each other.
        /// </summary>
        protected override int GetSortOrder(IExtendedPropertyModel model)
        {
            return model.Name switch
            {
                nameof(UnitName) => 1,
                nameof(UnitDescription) => 2,
                nameof(IsNodeEnabled) => 3,
                nameof(NodeUserName) => 4,
                nameof(Description) => 5,
                _ => 100
            };
        }

        /// <summary>
        /// Yields at most one message: -1 gives "Must be non negative", while 0 and 50 give
        /// nothing; NaN also gives nothing, because NaN &lt; 0 is false.
        /// </summary>
        private IEnumerable<string> GetFrequencyErrors(double frequency)
        {
            if (frequency < 0)
                yield return "Must be non negative";
        }

        #region Explicit Implements of IDataErrorInfo interface

        /// <summary>
        /// Asks for errors with a null property name and returns the first one, or an empty string
        /// when the result is null or empty.
        /// </summary>
        string IDataErrorInfo.Error => GetErrors(null)?.Cast<string>().FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// Same first-error-or-empty rule, applied to the errors of the named column.
        /// </summary>
        string IDataErrorInfo.this[string columnName] => GetErrors(columnName)?.Cast<string>().FirstOrDefault() ?? string.Empty;

        #endregion

        #region INotifyDataErrorInfo Interface implementations

        /// <summary>
        /// These explicit members forward to the inherited ones, so subscribers to ErrorsChanged
        /// attach to the same event the base raises.
        /// </summary>
        bool INotifyDataErrorInfo.HasErrors => HasErrors;

        event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
        {
            add => ErrorsChanged += value;
            remove => ErrorsChanged -= value;
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) => GetErrors(propertyName);
        #endregion
    }
}
