/*
 * Represents one step in a build pipeline as a list item. It shows the step's order, a name and
 * description taken from attributes on the step's type, and its editable properties.
 * PropertiesCommand opens the build step properties dialog, passing the step, this view model and
 * the project. When the dialog closes, Properties is rebuilt from the model, so the rows show
 * whatever the dialog wrote back.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Brirotra.Natrix.Project;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels;

public class BuildStepViewModel : BindableBase
{
    private BuildStepPropertyViewModel[] _properties;
    private IProject _project;
    private IBuildStep _model;
    private ISystemDialogService _dialogService;
    private bool _hasProperties;

    public int Order { get; }
    public string Name { get; }
    public string Description { get; }

    public bool HasProperties
    {
        get { return _hasProperties; }
        set { SetProperty(ref _hasProperties, value); }
    }

    public BuildStepPropertyViewModel[] Properties
    {
        get { return _properties; }
        set { SetProperty(ref _properties, value); }
    }

    public ICommand PropertiesCommand { get; }

    public BuildStepViewModel(int order, IProject project, IBuildStep model, ISystemDialogService dialogService)
    {
        _model = model;
        _project = project;
        _dialogService = dialogService;

        PropertiesCommand = new DelegateCommand(ShowPropertiesDialog);

        Order = order;
        // Attributes are read from the runtime type of the step, not from the IBuildStep
        // interface.
        Name = GetDisplayName(model.GetType());
        Description = GetDescription(model.GetType());

        Properties = BuildStepPropertyViewModel.Create(model);
        // Computed once here. The rebuild after the dialog closes does not update it.
        HasProperties = Properties.Any();
    }

    private static string GetDisplayName(MemberInfo type)
    {
        return type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? type.Name;
    }

    private static string GetDescription(MemberInfo type)
    {
        // Uses a fixed placeholder text when the step type has no DescriptionAttribute.
        return type.GetCustomAttribute<DescriptionAttribute>()?.Description ?? "Description missing";
    }

    private void ShowPropertiesDialog()
    {
        // These keys are the values the dialog receives. Its view model looks them up by these
        // exact names.
        var dialogParameters = new DialogParameters
        {
            { "Model", _model },
            { "ViewModel", this },
            { "Project", _project },
            { "Order", Order },
            { "DisplayName", Name },
            { "Description", Description },
        };

        // The dialog name must match the registration in NatrixProjectModule.
        _dialogService.ShowDialog("/Modules/ModelModule/Dialogs/BuildStepPropertiesDialog", dialogParameters, r =>
        {
            // Runs whatever the dialog result is. It creates new row instances, so any edits held
            // in the previous rows are dropped.
            Properties = BuildStepPropertyViewModel.Create(_model);
        });
    }

    public IBuildStep GetModel()
    {
        return _model;
    }
}
