using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps;

/// <summary>
/// Represents the completion arguments for selecting a track type and use case sub category for data import.
/// </summary>
/// <param name="selectedUseCaseSubCategory">The selected use case sub category.</param>
/// <param name="classMap">Map of integer class codes to a string label representation.</param>
internal class SelectDataTypeStepCompletionArgs(UseCaseOption selectedUseCaseSubCategory, Dictionary<string, string>? classMap = null)
    : StepCompletionArgs
{
    // The initialized class map if YAML format selected and file is found otherwise empty dictionary is initialized.
    public IReadOnlyDictionary<string, string> ClassMap { get; } =
        new ReadOnlyDictionary<string, string>(classMap ?? []);

    /// <summary>
    /// Gets the selected use case subcategory.
    /// </summary>
    public UseCaseOption SelectedUseCaseSubCategory { get; } = selectedUseCaseSubCategory;
}
