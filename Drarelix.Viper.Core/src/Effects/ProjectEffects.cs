/*
 * Handles project and unit files through the project service. It loads projects, project
 * definitions and units, saves compound units and definitions, creates native units, and imports
 * an H5 file as nodes. Each method maps success and failure into messages keyed by the project id,
 * document id, task id or file path the caller supplied. All but LoadProjectAsync are extension
 * methods on the context, and none runs under a cancellation token.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Brirotra;
using System.Threading.Tasks;

public static class ProjectEffects
{
    public static Task LoadProjectAsync(EffectContext<IProjectService, Message> context, FileSystemPath projectFilePath, BackgroundTaskId taskId)
    {
        return context.ExecuteAsync(
            service => service.LoadProjectAsync(projectFilePath),
            null,
            project => (Message)new Message.OnLoadProjectSucceeded(taskId, project),
            exception => (Message)new Message.OnLoadProjectFailed(taskId, exception));
    }

    public static Task LoadProjectUnitAsync(
        this EffectContext<IProjectService, Message> context,
        ProjectId projectId,
        FileSystemPath unitFilePath)
    {
        // The service result is split into the unit and its last-modified value. The file path in
        // both messages comes from the argument, not from the result.
        return context.ExecuteAsync(
            service => service.LoadUnitAsync(unitFilePath),
            null,
            result => new Message.OnLoadProjectUnitSucceeded(projectId, unitFilePath, result.Unit, result.LastModified),
            exception => new Message.OnLoadProjectUnitFailed(projectId, unitFilePath, exception));
    }

    public static Task SaveUnitDocumentAsync(
        this EffectContext<IProjectService, Message> context,
        DocumentId documentId,
        Unit.Compound unit,
        FileSystemPath filePath)
    {
        // Here the success lambda takes no argument and reports only the document id.
        // SaveNewUnitAsync maps the same call's result as a last-modified value.
        return context.ExecuteAsync(
            service => service.SaveCompoundUnitAsync(unit, filePath),
            null,
            () => new Message.OnSaveUnitDocumentSucceeded(documentId),
            exception => new Message.OnSaveUnitDocumentFailed(documentId, exception));
    }

    public static Task SaveNewUnitAsync(
        this EffectContext<IProjectService, Message> context,
        ProjectId? projectId,
        Unit.Compound unit,
        FileSystemPath filePath,
        bool open)
    {
        // The projectId, which may be null, and the open flag pass straight through to the success
        // message. The failure message is keyed by file path only.
        return context.ExecuteAsync(
            service => service.SaveCompoundUnitAsync(unit, filePath),
            null,
            lastModified => new Message.OnSaveNewUnitSucceeded(projectId, unit, filePath, lastModified, open),
            exception => new Message.OnSaveNewUnitFailed(filePath, exception));
    }

    public static Task CreateNativeUnitAsync(
        this EffectContext<IProjectService, Message> context,
        ProjectId? projectId,
        FileSystemPath location,
        string unitName,
        string mainMethodName,
        bool open)
    {
        // The result supplies both the unit file path and the header file path, plus the unit and
        // its last-modified value. The open flag passes through from the caller.
        return context.ExecuteAsync(
            service => service.CreateNativeUnitAsync(
                location,
                unitName,
                mainMethodName),
            null,
            result => new Message.OnCreateNativeUnitSucceeded(
                projectId,
                result.UnitFilePath,
                result.Unit,
                result.HeaderFilePath,
                result.LastModified,
                open),
            exception => new Message.OnCreateNativeUnitFailed(projectId, exception));
    }

    public static Task SaveProjectDefinitionAsync(
        this EffectContext<IProjectService, Message> context,
        FileSystemPath projectFilePath,
        ProjectDefinition projectDefinition)
    {
        // Null is passed where the other methods map a success result, so only a failure builds a
        // message here.
        return context.ExecuteAsync(
            service => service.SaveProjectDefinitionAsync(projectFilePath, projectDefinition),
            null,
            null,
            exception => new Message.OnSaveProjectDefinitionFailed(projectFilePath, exception));
    }

    public static Task LoadProjectDefinitionAsync(
        this EffectContext<IProjectService, Message> context,
        ProjectId projectId,
        FileSystemPath projectFilePath)
    {
        return context.ExecuteAsync(
            service => service.LoadProjectDefinitionAsync(projectFilePath),
            null,
            definition => new Message.OnLoadProjectDefinitionSucceeded(projectId, definition),
            exception => new Message.OnLoadProjectDefinitionFailed(projectId, exception));
    }

    public static Task LoadH5FileAsUnitAsync(
        this EffectContext<IProjectService, Message> context,
        DocumentId documentId,
        FileSystemPath h5FilePath,
        double x,
        double y)
    {
        // The x and y coordinates are not sent to the service. They travel with the loaded
        // templates in the success message, while the failure message carries only the exception.
        return context.ExecuteAsync(
            service => service.LoadH5FileAsNodesAsync(h5FilePath),
            null,
            templates => new Message.OnLoadH5FileSucceeded(documentId, templates, x, y),
            exception => new Message.OnLoadH5FileFailed(exception));
    }
}
