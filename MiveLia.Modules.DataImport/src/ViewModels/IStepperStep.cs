namespace MiveLia.Modules.DataImport.ViewModels;

/// <summary>
/// A step of a stepper: activated with the previous step's result, completed into its own.
/// </summary>
public interface IStepperStep
{
    int StepIndex { get; }
    string Name { get; }
    string Description { get; }
    bool Completed { get; }
    bool IsActive { get; }
    bool IsLoading { get; }
    string LoadingText { get; }

    void Activate(StepCompletionArgs previousStepArgs = null);
    void Deactivate();
    /// <summary>
    /// Null when the step cannot complete yet.
    /// </summary>
    StepCompletionArgs Complete();
}

/// <summary>
/// A step of the data import wizard.
/// </summary>
public interface IDataImportWizardStep : IStepperStep
{
}
