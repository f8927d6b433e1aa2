/*
 * Backs a selection editor for an ImValueType. The selected value and the list of choices each
 * come from an observable, and a newly chosen value is handed on through the onSet callback passed
 * to the constructor.
 */
using System;
using System.Collections.Generic;
using MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;
using Drarelix.Viper.Object;
using GalnoZo.Embryo.ReactiveUI;
using Prism.Commands;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class ImValueTypeSelectionValueEditorViewModel : ReactiveViewModel
    {
        readonly IReactiveOneWayBinding<IEnumerable<ImValueType>> options;
        readonly IReactiveTwoWayBinding<ImValueType> value;

        public ImValueTypeSelectionValueEditorViewModel(
            IObservable<ImValueType> value,
            IObservable<IEnumerable<ImValueType>> options,
            Action<ImValueType> onSet)
        {
            this.value = CreateTwoWayBinding(value, onSet, nameof(Value));
            this.options = CreateOneWayBinding(options, nameof(Options));
        }

        public ImValueType Value
        {
            get => value.Value;
            // Assigns through the two-way binding that was created with onSet; this class stores
            // no value of its own.
            set => this.value.Value = value;
        }

        public IEnumerable<ImValueType> Options => options.Value;
    }
}
