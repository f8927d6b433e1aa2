/*
 * Documents one output parameter of a unit, projecting value type, name and description from the
 * OutputParameter observable while Id stays fixed for matching in a parent list.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Documentation.Parameters;

public class UnitDocumentationOutputParameterViewModel : ReactiveViewModel
{
	private readonly IReactiveOneWayBinding<ParameterValueType> _valueType;
	private readonly IReactiveOneWayBinding<string> _parameterName;
	private readonly IReactiveOneWayBinding<string> _description;

	public UnitDocumentationOutputParameterViewModel(
		ParameterId id,
		IObservable<OutputParameter> outputParameter)
	{
		Id = id;
		_valueType = CreateOneWayBinding(outputParameter.Select(p => p.ValueType), nameof(ValueType));
		// Unlike the input parameter view model, the fallback uses the raw id name with no
		// CapitalizeReplaceUnderscore step, so an output without a display name shows its id name
		// unchanged.
		_parameterName = CreateOneWayBinding(outputParameter.Select(p => p.DisplayName ?? p.Id.Name), nameof(ParameterName));
		_description = CreateOneWayBinding(outputParameter.Select(p => p.Description), nameof(Description));
	}

	public ParameterId Id { get; }
	public ParameterValueType ValueType => _valueType.Value;
	public string ParameterName => _parameterName.Value;
	public string Description => _description.Value;
}
