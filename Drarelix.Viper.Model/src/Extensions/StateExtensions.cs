using System.Collections.Immutable;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

namespace Drarelix.Viper.Model.Extensions;

/// <summary>
/// Lookups over application state that return null at the first missing link instead of throwing.
/// </summary>
public static class StateExtensions
{
    /// <summary>
    /// Builds the context for a compound unit document; null if the document is not a compound
    /// unit, or its project or unit state is missing.
    /// </summary>
    public static CompoundUnitDocumentContext? GetCompoundUnitDocumentContext(
        this State state,
        DocumentId documentId
    )
    {
        if (
            !state.Documents.TryGet(documentId, out var documentValue)
            || documentValue is not Document.CompoundUnit documentCompoundUnit
        )
        {
            return null;
        }

        if (!state.Projects.TryGetValue(documentCompoundUnit.ProjectId, out var projectValue))
        {
            return null;
        }

        if (
            !projectValue.UnitDocumentStates.TryGetValue(
                documentCompoundUnit.UnitId,
                out var unitDocumentStateValue
            )
        )
        {
            return null;
        }

        var project = projectValue;
        var unitDocumentState = unitDocumentStateValue;

        // The link context is present only when the unit state has a linked node path and linking
        // has produced results holding that path.
        var context = unitDocumentState.LinkedNodePath is { } linkedNodePath
            ? projectValue.LinkResults?.Contexts.GetValueOrDefault(linkedNodePath)
            : null;

        return new CompoundUnitDocumentContext(
            Project: project,
            State: unitDocumentState,
            LinkContext: context, // Unit context, if linking has been performed
            state.UserSettings,
            state.Hardware
        );
    }

    /// <summary>
    /// Retrieves the selected camera for an image collection document, if present.
    /// </summary>
    /// <param name="state">The instance of the <see cref="State"/> class containing the image collection document to query.</param>
    /// <param name="documentId">The unique identifier of the document for which to retrieve the selected camera.</param>
    /// <returns>
    /// The selected camera for the specified image collection document, if present. <see langword="null"/> otherwise.
    /// </returns>
    public static Camera? GetImageCollectionDocumentSelectedCamera(
        this State state,
        DocumentId documentId
    )
    {
        if (!state.Documents.TryGet(documentId, out var documentValue))
        {
            return null;
        }

        // Null when the document is not an image collection or has no selected camera.
        if (
            documentValue is not Document.ViperImageCollection
            {
                Node.SelectedCamera: { } selectedCamera
            }
        )
        {
            return null;
        }

        // A selected camera id not present among the hardware cameras also yields null.
        if (!state.Hardware.Cameras.TryGet(selectedCamera, out var camera))
        {
            return null;
        }

        return camera;
    }

    /// <summary>
    /// Retrieves the selected camera for an image collection document node, if present.
    /// </summary>
    /// <param name="state">The instance of the <see cref="State"/> class containing the image collection document node to query.</param>
    /// <param name="documentId">The unique identifier of the document containing the image collection node for which to retrieve the selected camera.</param>
    /// <param name="nodeId">The unique identifier of the image collection node for which to retrieve the selected camera.</param>
    /// <returns>
    /// The selected camera for the specified image collection document node, if present. <see langword="null"/> otherwise.
    /// </returns>
    public static Camera? GetImageCollectionNodeSelectedCamera(
        this State state,
        DocumentId documentId,
        NodeId nodeId
    )
    {
        if (!state.Documents.TryGet(documentId, out var documentValue))
        {
            return null;
        }

        if (documentValue is not Document.CompoundUnit documentCompoundUnit)
        {
            return null;
        }

        if (!state.Projects.TryGetValue(documentCompoundUnit.ProjectId, out var projectValue))
        {
            return null;
        }

        if (
            !projectValue.UnitDocumentStates.TryGetValue(
                documentCompoundUnit.UnitId,
                out var unitDocumentStateValue
            )
        )
        {
            return null;
        }

        // The node is looked up in the unit opened by the document, so it must belong to that
        // unit.
        if (!unitDocumentStateValue.Unit.Nodes.TryGetNode(nodeId, out var nodeValue))
        {
            return null;
        }

        // Only image collection nodes with a selected camera go on to the hardware lookup.
        if (
            nodeValue is not Node.ImageCollection
            {
                SelectedCamera: { } selectedCamera
            }
        )
        {
            return null;
        }

        if (!state.Hardware.Cameras.TryGet(selectedCamera, out var camera))
        {
            return null;
        }

        return camera;
    }
}
