using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiveLia.Modules.DataConversion.Api;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps;

/// <summary>
/// Represents a track type option.
/// </summary>
/// <param name="name">The name of the track type.</param>
/// <param name="supportedUseCases">The list of supported use cases for the track type.</param>
internal class DataImportDataType(string name, List<SupportedUseCase> supportedUseCases)
{
    /// <summary>
    /// Gets the name of the track type.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Gets the list of supported use cases for the track type.
    /// </summary>
    public ReadOnlyCollection<SupportedUseCase> SupportedUseCases { get; } = new(supportedUseCases);
}

/// <summary>
/// Represents a supported use case.
/// </summary>
/// <param name="name">The name of the supported use case.</param>
/// <param name="description">The description of the supported use case.</param>
/// <param name="useCaseSubCategories">The list of use case subcategories.</param>
internal class SupportedUseCase(string name, string description, List<IUseCaseOption>? useCaseSubCategories = null)
{
    /// <summary>
    /// Gets the name of the supported use case.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Gets the description of the supported use case.
    /// </summary>
    public string Description { get; } = description;

    /// <summary>
    /// Gets the list of use case options.
    /// </summary>
    public ReadOnlyCollection<IUseCaseOption> SubOptions { get; } = new(useCaseSubCategories ?? []);
}

/// <summary>
/// Represents the label format options available for object detection.
/// </summary>
internal class ObjectDetectionSubCategoriesCollection : List<IUseCaseOption>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectDetectionSubCategoriesCollection"/> class.
    /// </summary>
    public ObjectDetectionSubCategoriesCollection(ISystemDialogService dialogService)
    {
        // NoLabels is taken out of the enum list so it can be offered once, first, under the
        // label "No Labels" instead of its enum name.
        var list = Enum.GetValues<ImageAnnotationFormat>()
            .Except(
            [
                ImageAnnotationFormat.NoLabels // exclude this
            ])
            .Select(x => new UseCaseOption(x.ToString(),
                x,
                GetSubOptions(x, dialogService),
                UseCaseOptionType.OneOf));

        list = list.Prepend(new UseCaseOption("No Labels",
            ImageAnnotationFormat.NoLabels,
            null,
            UseCaseOptionType.OneOf));

        // All formats are wrapped in one option with an empty name, so the object detection use
        // case exposes a single one-of choice.
        Add(new OneOfUseCaseOption(string.Empty, [.. list]));
    }

    /// <summary>
    /// Gets the subcategory options depending on the the associate format value.
    /// </summary>
    private List<IUseCaseOption> GetSubOptions(ImageAnnotationFormat imageAnnotationFormat,
        ISystemDialogService dialogService)
    {
        // Only Yolo gets a file picker, for the optional class map read at completion; every other
        // format has no sub-options.
        if (imageAnnotationFormat == ImageAnnotationFormat.Yolo)
        {
            return
            [
                new FileBrowseOption("Class Map File", dialogService,
                    fileFilter:
                    "YAML file (*.yaml;*.yml)|*.yaml;*.yml")
            ];
        }

        return [];
    }
}
