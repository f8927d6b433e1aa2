/*
 * Builds the documentation page shown in the property grid for a built-in library unit. The unit
 * observable feeds the display name and the formatted description, which the supplied factory
 * turns into a container view model; the input and output parameter id lists are mapped to
 * per-parameter view models through their own factories. The instance serves as its own property
 * tool header, drawn with a named template, and ShowHeaderOnly is always true.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Documentation.Description;
using MiveLia.Viper.ViewModels.Documentation.Parameters;
using MiveLia.Viper.ViewModels.PropertyGrid;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.HyperText;
using static Drarelix.Viper.Model.PropertyGridKey;

namespace MiveLia.Viper.ViewModels.Documentation;

public class UnitDocumentationPropertyGridViewModel : PropertyGridViewModel, IHasPropertyGridHeader
{
	private readonly IReactiveOneWayBinding<string> _displayName;
	private readonly IReactiveOneWayBinding<UnitDocumentationContainerViewModel> _description;

	public UnitDocumentationPropertyGridViewModel(
		BuiltInLibraryUnit key,
		IObservable<Unit> unit,
		IObservable<IImmutableList<ParameterId>> inputParameterIds,
		IObservable<IImmutableList<ParameterId>> outputParameterIds,
		Func<ParameterId, UnitDocumentationInputParameterViewModel> createUnitDocumentationInputParameterViewModel,
		Func<ParameterId, UnitDocumentationOutputParameterViewModel> createUnitDocumentationOutputParameterViewModel,
		Func<Container, UnitDocumentationContainerViewModel> createUnitDocumentationContainerViewModel)
		: base(key)
	{
		_displayName = CreateOneWayBinding(unit.Select(u => u.Info.DisplayName), nameof(DisplayName));
		// The match test compares the current view model's HyperText with the new Documentation by
		// reference, so a container that is equal but a different instance does not count as the
		// same one.
		_description = CreateOneWayAsViewModelBinding(
			unit.SelectNotNullDistinct(u => u.Info.Documentation),
			createUnitDocumentationContainerViewModel,
			static (vm, item) => ReferenceEquals(vm.HyperText, item),
			nameof(FormattedDescription));

		// Parameter view models are matched to ids by equality, so the same ParameterId in an
		// updated list corresponds to the existing view model.
		InputParameters = BindListAsViewModels(inputParameterIds, createUnitDocumentationInputParameterViewModel, static (vm, id) => vm.Id==id);
		OutputParameters = BindListAsViewModels(outputParameterIds, createUnitDocumentationOutputParameterViewModel, static (vm, id) => vm.Id==id);
	}

	public string DisplayName => _displayName.Value;
	public UnitDocumentationContainerViewModel FormattedDescription => _description.Value;
	public IReactiveList<UnitDocumentationInputParameterViewModel> InputParameters { get; }
	public IReactiveList<UnitDocumentationOutputParameterViewModel> OutputParameters { get; }

	public object? PropertyToolHeader => this;
	public string PropertyToolHeaderTemplate => "DocumentationPropertyHeaderTemplate";
	public bool ShowHeaderOnly => true;
}
