/*
 * Documents one input parameter of a unit. Each shown field is projected from the same
 * InputParameter observable: value type, name, default value and description, plus the display
 * name of the option chosen by the default value when the contract is an Integer with options. Id
 * stays fixed after construction, so a parent list can match this view model to its parameter.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Brirotra;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Viper.ViewModels.Documentation.Description;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.ParameterValueContract;

namespace MiveLia.Viper.ViewModels.Documentation.Parameters;

public class UnitDocumentationInputParameterViewModel : ReactiveViewModel
{
	private readonly IReactiveOneWayBinding<ParameterValueType> _valueType;
	private readonly IReactiveOneWayBinding<string> _parameterName;
	private readonly IReactiveOneWayBinding<object> _defaultValue;
	private readonly IReactiveOneWayBinding<string> _description;
	private readonly IReactiveOneWayBinding<string?> _oneOfDefaultValue;

	public UnitDocumentationInputParameterViewModel(
		ParameterId id,
		IObservable<InputParameter> inputParameter)
	{
		Id = id;
		_valueType = CreateOneWayBinding(inputParameter.Select(p => p.ValueType), nameof(ValueType));
		_parameterName = CreateOneWayBinding(inputParameter.Select(p => p.DisplayName ?? p.Id.Name.CapitalizeReplaceUnderscore()), nameof(ParameterName));
		_defaultValue = CreateOneWayBinding(inputParameter.Select(p => p.ValueContract.GetDefaultValue()), nameof(DefaultValue));
		_description = CreateOneWayBinding(inputParameter.Select(p => p.Description), nameof(Description));
		_oneOfDefaultValue = CreateOneWayBinding(inputParameter
			.SelectNotNullDistinct( p =>
			{
				// Example: a default of 2 on an Integer contract with options gives the third
				// option's DisplayName; with only two options, a negative default, a default that
				// is not an int, or no options, the selector returns null instead.
				if (p.ValueContract.GetDefaultValue() is int i
					&& p.ValueContract is Integer{Options: {} options}
					&& options.Options.ElementAtOrDefault(i) is var option
					&& option != default)
				{
					return option.DisplayName;
				}

				return default;
			}), nameof(OneOfDefaultValue));
	}

	public ParameterId Id { get; }
	public ParameterValueType ValueType => _valueType.Value;
	public string ParameterName => _parameterName.Value;
	public object DefaultValue => _defaultValue.Value;
	public string? OneOfDefaultValue => _oneOfDefaultValue.Value;
	public string Description => _description.Value;
}
