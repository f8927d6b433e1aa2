/*
 * Builds documentation property grids for hardware devices and built-in library units, and turns
 * HyperText documentation content into view models. Every value is derived from the shared _state
 * observable, so the grids follow state changes. Parameter lists are exposed as id observables,
 * paired with factories that build one view model per parameter id on demand. HyperText is
 * converted by a switch that recurses through containers. Code fragments and image resources are
 * resolved by scanning the built-in unit libraries and taking the first library that returns a
 * result.
 */
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using MiveLia.Viper.ViewModels.Documentation;
using MiveLia.Viper.ViewModels.Documentation.Description;
using MiveLia.Viper.ViewModels.Documentation.Parameters;
using MiveLia.Viper.ViewModels.PropertyGrid;
using MiveLia.Viper.ViewModels.PropertyGrid.Boards;

namespace MiveLia.Viper.App;

public partial class ViewModelFactory
{
    private PropertyGridViewModel CreateNodeExplorerDevicePropertyGridViewModel(PropertyGridKey.NodeExplorerDevice ned)
    {
        // The device is found in two steps: the board by BoardId, then the device within it by
        // DeviceId; a miss at either step yields null.
        var device = _state
            .SelectNotNullDistinct(s => s.Hardware.Boards.TryGet(ned.BoardId, out var b) ? b : null)
            .SelectNotNullDistinct(b => b.Devices.Entities.TryGetValue(ned.DeviceId, out var d) ? d : null);

        var name = device.SelectNotNullDistinct(d => d.Name);
        var description = device.SelectNotNullDistinct(d => d.Description);
        // The device type enum is passed as its string form.
        var type = device.SelectNotNullDistinct(d => d.Type.ToString());
        var inputIds = device.SelectNotNullDistinct(d => d.Inputs.Ids);
        return new DeviceDocumentationPropertyGridViewModel(ned, ned.BoardId, ned.DeviceId, name, description, type, inputIds, GetCreateUnitDocumentationInputParameterViewModelFunc(device));
    }

    /// <summary>
    /// Each returned delegate call looks the parameter up on every device emission, so the
    /// parameter view model follows changes to the device's inputs.
    /// </summary>
    private Func<ParameterId, UnitDocumentationInputParameterViewModel> GetCreateUnitDocumentationInputParameterViewModelFunc(IObservable<Device> device) =>
        parameterId =>
            new UnitDocumentationInputParameterViewModel(parameterId,
                device.SelectNotNullDistinct(d => d.Inputs.TryGet(parameterId, out var i) ? i : null));

    private PropertyGridViewModel CreateBuiltInUnitDocumentationPropertyGridViewModel(
        PropertyGridKey.BuiltInLibraryUnit builtInLibraryUnitKey)
    {
        // GetValueOrDefault gives null when the unit id is not among the built-in units.
        var unit = _state.SelectNotNullDistinct(s => s.BuiltInLibraryUnits.GetValueOrDefault(builtInLibraryUnitKey.UnitId));
        // Function units keep parameters directly, while compound units keep them under Nodes; any
        // other unit kind maps to null.
        var inputParameterIds = unit.SelectNotNullDistinct(u => u switch
        {
            Unit.Function f => f.InputParameters.Ids,
            Unit.Compound c => c.Nodes.InputParameters.Ids,
            _ => null
        });
        var outputParameterIds = unit.SelectNotNullDistinct(u => u switch
        {
            Unit.Function f => f.OutputParameters.Ids,
            Unit.Compound c => c.Nodes.OutputParameters.Ids,
            _ => null
        });

        // Uses plain Select, so a missing id or an unsupported unit kind throws inside the
        // selector, and Rx delivers that as OnError to the subscriber.
        IObservable<InputParameter> GetInput(ParameterId id) =>
            unit.Select<Unit, InputParameter>(u => u switch
            {
                Unit.Function f when f.InputParameters.TryGet(id, out var i) => i,
                Unit.Compound c when c.Nodes.InputParameters.TryGet(id, out var i) => i,
                _ => throw new NotSupportedException()
            });

        IObservable<OutputParameter> GetOutput(ParameterId id) =>
            unit.Select<Unit, OutputParameter>(u => u switch
            {
                Unit.Function f when f.OutputParameters.TryGet(id, out var o) => o,
                Unit.Compound c when c.Nodes.OutputParameters.TryGet(id, out var o) => o,
                _ => throw new NotSupportedException()
            });

        // Parameter view models are created lazily per id by the grid, each with its own lookup
        // stream.
        Func<ParameterId, UnitDocumentationInputParameterViewModel> createInputParameterViewModel =
            id => new UnitDocumentationInputParameterViewModel(id, GetInput(id));

        Func<ParameterId, UnitDocumentationOutputParameterViewModel> createOutputParameterViewModel =
            id => new UnitDocumentationOutputParameterViewModel(id, GetOutput(id));

        return new UnitDocumentationPropertyGridViewModel(builtInLibraryUnitKey,
            unit,
            inputParameterIds,
            outputParameterIds,
            createInputParameterViewModel,
            createOutputParameterViewModel,
            CreateUnitDocumentationContainerViewModel);
    }

    /// <summary>
    /// Maps each HyperText kind to a view model, and any unrecognised kind throws
    /// NotSupportedException. Containers recurse through CreateUnitDocumentationContainerViewModel,
    /// which passes this method back as the item factory, so nesting of any depth is handled.
    /// </summary>
    private UnitDocumentationHyperTextViewModel CreateHyperTextViewModel(HyperText hyperText) =>
        hyperText switch
        {
            HyperText.CodeBlock n => new UnitDocumentationCodeBlockViewModel(n, n.Language, Observable.Return(n.Code)),
            HyperText.CodeFragment n => CreateUnitDocumentationCodeFragmentViewModel(n),
            HyperText.Container n => CreateUnitDocumentationContainerViewModel(n),
            HyperText.HeaderBlock n => CreateUnitDocumentationHeaderBlockViewModel(n),
            HyperText.Image n => CreateUnitDocumentationImageViewModel(n),
            HyperText.TextBlock n => new UnitDocumentationTextBlockViewModel(hyperText, n.Text, n.Bold, n.Italic, n.Underline),
            _ => throw new NotSupportedException()
        };

    private UnitDocumentationContainerViewModel CreateUnitDocumentationContainerViewModel(HyperText.Container container) =>
        new UnitDocumentationContainerViewModel(container, container.Items, CreateHyperTextViewModel);

    private UnitDocumentationCodeBlockViewModel CreateUnitDocumentationCodeFragmentViewModel(
        HyperText.CodeFragment codeFragment)
    {
        // Libraries are tried in the enumeration order of BuiltInUnitLibraries, and the first
        // non-null fragment wins; null means no library resolved the reference.
        var code = _state.SelectNotNullDistinct(s =>
        {
            foreach (var library in s.BuiltInUnitLibraries.Values)
            {
                var fragment = library.ResolveCodeFragment(codeFragment.CodeFragmentRef);
                if (fragment is not null)
                {
                    return fragment.Code;
                }
            }

            return null;
        });

        return new UnitDocumentationCodeBlockViewModel(codeFragment, codeFragment.Language, code);
    }

    /// <summary>
    /// Headers reuse the text block view model with bold and underline on and italic off.
    /// </summary>
    private UnitDocumentationTextBlockViewModel CreateUnitDocumentationHeaderBlockViewModel(
        HyperText.HeaderBlock headerBlock) =>
        new UnitDocumentationTextBlockViewModel(headerBlock, headerBlock.Text, true, false, true);

    private UnitDocumentationImageViewModel CreateUnitDocumentationImageViewModel(HyperText.Image image)
    {
        // Resolved the same way as code fragments: the first library returning a non-null URI
        // wins, and null when none does.
        var uri = _state.SelectNotNullDistinct(s =>
        {
            foreach (var library in s.BuiltInUnitLibraries.Values)
            {
                var resolvedUri = library.ResolveResourceUri(image.ResourceRef);
                if (resolvedUri is not null)
                {
                    return resolvedUri;
                }
            }

            return null;
        });

        // Width and height come straight from the HyperText image, not from the resolved resource.
        return new UnitDocumentationImageViewModel(
            image,
            uri,
            image.Width,
            image.Height);
    }
}
