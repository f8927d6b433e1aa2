using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using MiveLia.Modules.DataConversion.Api;
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps;

/// <summary>
/// Represents the step for selecting a track type for data import.
/// </summary>
[SuppressMessage("Style", "IDE0060:Remove unused parameter")]
internal class SelectDataImportDataTypeStep : StepperStepBase, IDataImportWizardStep
{
    private readonly ISystemDialogService _dialogService;
    private DataImportDataType? _selectedDataImportDataType;
    private SupportedUseCase? _selectedSupportedUseCase;
    private UseCaseOption? _selectedUseCaseSubCategory;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectDataImportDataTypeStep"/> class.
    /// </summary>
    /// <param name="dialogService">The system dialog service for file dialogs.</param>
    /// <param name="stepIndex">The index of the step.</param>
    public SelectDataImportDataTypeStep(ISystemDialogService dialogService, int stepIndex)
        : base("Select Label Format", "", stepIndex)
    {
        _dialogService = dialogService;

        // Radar has no use cases, so selecting it leaves no use case and no subcategory, and the
        // step cannot complete.
        DataImportDataTypes = new ReadOnlyCollection<DataImportDataType>(
        [
            new DataImportDataType("Image", [
                new SupportedUseCase("Object Detection", "For detecting the position of objects in a scene e.g. detecting the position of vehicles in traffic.", new ObjectDetectionSubCategoriesCollection(dialogService)),
                new SupportedUseCase("Image Classification", "Detecting the presence of sets of objects in a scene e.g. human presence detection.")
            ]),
            new DataImportDataType("Radar", []),
            new DataImportDataType("Audio", [
                new SupportedUseCase("Sound Event Detection/Speech Recognition", ""),
                new SupportedUseCase("Audio Regression", "Direction of arrival.")
            ]),
            new DataImportDataType("Other data",
            [
                new SupportedUseCase("Time Series Classification", ""),
                new SupportedUseCase("Time Series Regression", "")
            ])
        ]);

        // Pre-select first items in lists
        SelectedDataImportDataType = DataImportDataTypes.First();
        // Setting the data type first clears the use case, so the use case must be assigned
        // afterwards or it would end up null.
        SelectedSupportedUseCase = SelectedDataImportDataType.SupportedUseCases.First();
    }

    /// <summary>
    /// Gets the collection of available data import data types.
    /// </summary>
    public ReadOnlyCollection<DataImportDataType> DataImportDataTypes { get; }

    /// <summary>
    /// Gets or sets the currently selected data import data type.
    /// </summary>
    public DataImportDataType? SelectedDataImportDataType
    {
        get => _selectedDataImportDataType;
        set
        {
            // Changing the data type clears the use case, which in turn clears the subcategory, so
            // a stale selection from another type can never reach completion.
            if (SetProperty(ref _selectedDataImportDataType, value))
            {
                // Reset dependent property
                SelectedSupportedUseCase = null;
            }
        }
    }

    /// <summary>
    /// Gets or sets the currently selected supported use case.
    /// </summary>
    public SupportedUseCase? SelectedSupportedUseCase
    {
        get => _selectedSupportedUseCase;
        set
        {
            if (SetProperty(ref _selectedSupportedUseCase, value))
            {
                // Reset dependent property
                SelectedUseCaseSubCategory = null;
            }
        }
    }

    /// <summary>
    /// Gets or sets the currently selected use case subcategory.
    /// </summary>
    public UseCaseOption? SelectedUseCaseSubCategory
    {
        get => _selectedUseCaseSubCategory;
        set => SetProperty(ref _selectedUseCaseSubCategory, value);
    }

    /// <inheritdoc/>
    protected override StepCompletionArgs? CompleteInternal()
    {
        // Only return completion args if a valid selection has been made
        if (SelectedUseCaseSubCategory == null)
        {
            // Returning null keeps the wizard on this step instead of advancing.
            return null;
        }

        try
        {
            // If the user selected the YAML format ensure that a valid class map provided.
            var classMap = GetClassMap();

            // Create schema with the selected settings
            return new SelectDataTypeStepCompletionArgs(SelectedUseCaseSubCategory, classMap);
        }
        catch (Exception ex)
        {
            // Missing or empty class map files surface here as a dialog with the exception text,
            // and the step stays open for the user to pick another file or clear the field.
            _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK);
            return null;
        }
    }

    /// <summary>
    /// Gets the class map from the YAML file if the selected format is YAML.
    /// </summary>
    /// <returns>A dictionary containing the class map if available; otherwise, null.</returns>
    private Dictionary<string, string>? GetClassMap()
    {
        // If the SelectedUseCaseSubCategory is not YAML then we return null
        if (SelectedUseCaseSubCategory?.Value is not ImageAnnotationFormat annotationFormat ||
            annotationFormat != ImageAnnotationFormat.Yolo)
        {
            return null;
        }

        // If there is no FileBrowseOption or the file path is empty then we return null
        var filePath = SelectedUseCaseSubCategory.SubOptions.OfType<FileBrowseOption>().FirstOrDefault()?.Value?.ToString();
        // A blank path is allowed and means no class map; the completion args then hold an empty
        // dictionary.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        // Ensure the file exists before attempting to parse it
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The provided class map file {filePath} was not found. Please select another file or leave the " +
                $"field blank and try again.");
        }

        // Attempt to parse the YAML file for a class map - if none found then inform the user - otherwise return the map
        var classMap = YamlClassMapFileParser.GetClassMap(filePath);
        // A file that parses to nothing is rejected rather than treated as no map, because the
        // user explicitly chose a file.
        if (classMap == null || classMap.Count == 0)
        {
            throw new ArgumentException(
                $"No class mapping was found in the provided file {filePath}. Please select another file or leave the " +
                $"field blank and try again.");
        }

        return classMap;
    }
}
