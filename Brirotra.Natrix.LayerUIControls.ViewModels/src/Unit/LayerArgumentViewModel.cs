/*
 * Holds a layer-valued argument as a nested unit node built from the layer's unit and arguments.
 * ChangeLayerTypeCommand opens the unit browser dialog limited to network units, and an OK result
 * replaces the nested node with the chosen unit and its arguments. Test parsing rebuilds a
 * TensorFlowLayer from the current nested node and passes it to the parser.
 */
using System.Collections.Generic;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.Utils;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;

internal class LayerArgumentViewModel : UnitArgumentViewModelBase
{
    private UnitNodeViewModel _nested;
    private IUnitLibrary _library;

    public UnitNodeViewModel Nested
    {
        get => _nested;
        set => SetProperty(ref _nested, value);
    }
    
    public System.Windows.Input.ICommand ChangeLayerTypeCommand { get; }
    
    public LayerArgumentViewModel(LayerParameter model, IValidationTarget validator, TensorFlowLayer layer, IUnitLibrary library)
    : base(model, validator)
    {
        Nested = new UnitNodeViewModel(layer.Unit, layer.Arguments, library);
        Icon = Images.FromResource("IconsExtra/NetworkParameter_64x.png");
        
        ChangeLayerTypeCommand = new DelegateCommand(ChangeLayerType);
        
        // The command's handler reads this library later, when the dialog opens.
        _library = library;
    }

    
    private void ChangeLayerType()
    {
        var parameters = new DialogParameters();
        parameters.Add("WindowTitle", "Add New Layer");
        parameters.Add("ShowAddButton", true);
        parameters.Add("ShowAdvanced", false);
        parameters.Add("Units", _library);
        parameters.Add("Filter", UnitFilter.OnlyNetworkUnits);
        
        // The dialog service is resolved from the global Prism container each time the command
        // runs.
        var dialogService = ContainerLocator.Container.Resolve<ISystemDialogService>();
        dialogService.ShowDialog("/Modules/ModelModule/Dialogs/UnitBrowserDialog", parameters, result =>
        {
            // Any result other than OK leaves Nested unchanged.
            if(result.Result == ButtonResult.OK)
            {
                var unit = result.Parameters.GetValue<LibraryUnit>("Unit");
                var arguments = result.Parameters.GetValue<Dictionary<string, object>>("Arguments");

                // Replacing Nested raises change notification, so bindings to the nested node
                // refresh.
                Nested = new UnitNodeViewModel(unit, arguments, _library);
            }
        });
    }

    /// <summary>
    /// The cast requires the nested unit to be a FunctionUnit; any other unit type throws
    /// InvalidCastException here.
    /// </summary>
    public override void TestParse(IExpressionParser parser) =>
        parser.SetValue(Name, new TensorFlowLayer((FunctionUnit)Nested.Unit, Nested.GetArguments()));
}
