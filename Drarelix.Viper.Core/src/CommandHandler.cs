/*
 * Routes a stream of commands to effect functions, one switch branch per command type. The
 * constructor builds one top-level EffectContext from the dispatch callback and an optional
 * cancellation manager. It wraps each of the ten services in its own context built on that shared
 * one, and only then subscribes to the command stream. Each arriving command is pattern-matched in
 * Handle, and its fields are unpacked into the matching static effect call together with the right
 * service context. Disposing the handler ends the subscription, so no further commands reach
 * Handle.
 */
using System;
using System.Reactive.Linq;

namespace Drarelix.Viper.Core
{
    using System;
    using System.Threading.Tasks;
    using GalnoZo.Embryo.Core;
    using Drarelix.Viper.Services.Api;
    using Drarelix.Viper.Services.Api.StreamingProtocol;
    using Drarelix.Viper.Core.Effects;

    /// <summary>
    /// Dispatches incoming commands to the matching effect functions.
    /// </summary>
    public class CommandHandler : IDisposable
    {
        // Public constructor.
        public CommandHandler(
            // Observable commands to handle.
            IObservable<Command> commands,
            
            // Dispatch function to send messages.
            Action<Message> dispatch,
            
            // Services.
            IBoardService boardService,
            ICCompilationService cCompilationService,
            IClipboardSerializationService clipboardSerializationService,
            ICodeGenerationService codeGenerationService,
            IImageSessionService imageSessionService,
            IProjectService projectService,
            IRemoteDeploymentService remoteDeploymentService,
            IUnitLibraryService unitLibraryService,
            IUnitUiService unitUiService,
            IValidationService validationService
        )
            : this(
                commands,
                dispatch,
                boardService,
                cCompilationService,
                clipboardSerializationService,
                codeGenerationService,
                imageSessionService,
                projectService,
                remoteDeploymentService,
                unitLibraryService,
                unitUiService,
                validationService,
                null)
        {
        }

        // Protected constructor with cancellation manager override.
        protected CommandHandler(
            // Observable commands to handle.
            IObservable<Command> commands,

            // Dispatch function to send messages.
            Action<Message> dispatch,

            // Services.
            IBoardService boardService,
            ICCompilationService cCompilationService,
            IClipboardSerializationService clipboardSerializationService,
            ICodeGenerationService codeGenerationService,
            IImageSessionService imageSessionService,
            IProjectService projectService,
            IRemoteDeploymentService remoteDeploymentService,
            IUnitLibraryService unitLibraryService,
            IUnitUiService unitUiService,
            IValidationService validationService,

            // Cancellation manager override.
            ICancellationManager? cancellationManagerOverride)
        {
            // Create the top-level, message-dispatching context.
            Context = new EffectContext<Message>(
                dispatch,
                cancellationManagerOverride);

            // Create the service contexts.
            BoardServiceContext = new EffectContext<IBoardService, Message>(boardService, Context);
            // Every service context is built on the same Context, so all effects share one
            // dispatch callback and one cancellation manager. Context must therefore be assigned
            // before these lines. All contexts must also exist before the subscription below,
            // because a stream that emits on subscription calls Handle during Subscribe.
            CCompilationServiceContext = new EffectContext<ICCompilationService, Message>(cCompilationService, Context);
            ClipboardSerializationServiceContext = new EffectContext<IClipboardSerializationService, Message>(clipboardSerializationService, Context);
            CodeGenerationServiceContext = new EffectContext<ICodeGenerationService, Message>(codeGenerationService, Context);
            ImageSessionServiceContext = new EffectContext<IImageSessionService, Message>(imageSessionService, Context);
            ProjectServiceContext = new EffectContext<IProjectService, Message>(projectService, Context);
            RemoteDeploymentServiceContext = new EffectContext<IRemoteDeploymentService, Message>(remoteDeploymentService, Context);
            UnitLibraryServiceContext = new EffectContext<IUnitLibraryService, Message>(unitLibraryService, Context);
            UnitUiServiceContext = new EffectContext<IUnitUiService, Message>(unitUiService, Context);
            ValidationServiceContext = new EffectContext<IValidationService, Message>(validationService, Context);

            // Subscribe to the commands.
            _subscription = commands.Subscribe(
                command =>
                {
                    // The returned task is not awaited, so this callback returns as soon as the
                    // effect hands back its task. The next command can then start while an earlier
                    // asynchronous effect is still running. Because this subscription is made
                    // inside the constructor, a stream that emits immediately calls the virtual
                    // Handle before any derived constructor body has run.
                    Handle(command);
                });
        }

        // Returns a task that completes when the command's effect has finished.
        protected virtual Task Handle(Command command)
        {
            // Handle the command based on its type.
            switch (command)
            {
                // Board effects.
                case Command.GetAvailableBoards:
                    // GetAvailableBoards is synchronous, so WrapAsAsync runs it on the calling
                    // thread and returns an already completed task. No field of the command is
                    // read, so the type pattern declares no variable.
                    return WrapAsAsync(() => { BoardEffects.GetAvailableBoards(BoardServiceContext); });
                case Command.ResetBoard resetBoard:
                    // ResetBoard already returns a Task, so it is passed straight back without
                    // wrapping.
                    return BoardEffects.ResetBoard(BoardServiceContext, resetBoard.BoardId);

                // C compilation effects.
                case Command.CompileCCodeAsync compileCCodeAsync:
                    // The TaskId travels with the command into the effect. CancelBackgroundTask
                    // below receives the same kind of id.
                    return CCompilationEffects.CompileCCodeAsync(CCompilationServiceContext, compileCCodeAsync.Code, compileCCodeAsync.CodePackages, compileCCodeAsync.TaskId);
                case Command.DeleteBinary deleteBinary:
                    // DeleteBinary is synchronous like GetAvailableBoards. Any exception it throws
                    // leaves Handle directly rather than being stored in the returned task.
                    return WrapAsAsync(() => { CCompilationEffects.DeleteBinary(CCompilationServiceContext, deleteBinary.Path); });
                case Command.RunCodeAsync runCodeAsync:
                    return CCompilationEffects.RunCodeAsync(CCompilationServiceContext, runCodeAsync.ExecutionContext, runCodeAsync.ServerPath, runCodeAsync.TaskId);

                // Clipboard serialization effects.
                case Command.DeserializePastedGraphDataAsync deserializePastedGraphDataAsync:
                    return ClipboardSerializationEffects.DeserializePastedGraphDataAsync(ClipboardSerializationServiceContext, deserializePastedGraphDataAsync.DocumentId, deserializePastedGraphDataAsync.Xml, deserializePastedGraphDataAsync.Position, deserializePastedGraphDataAsync.OwnerUnitId);
                case Command.SerializeCopiedGraphDataAsync serializeCopiedGraphDataAsync:
                    // Copy and cut forward the same two fields, the document id and the clipboard
                    // data, and differ only in which effect function receives them.
                    return ClipboardSerializationEffects.SerializeCopiedGraphDataAsync(ClipboardSerializationServiceContext, serializeCopiedGraphDataAsync.DocumentId, serializeCopiedGraphDataAsync.GraphClipboardData);
                case Command.SerializeCutGraphDataAsync serializeCutGraphDataAsync:
                    return ClipboardSerializationEffects.SerializeCutGraphDataAsync(ClipboardSerializationServiceContext, serializeCutGraphDataAsync.DocumentId, serializeCutGraphDataAsync.GraphClipboardData);

                // Code generation effects.
                case Command.GenerateCodeAsync generateCodeAsync:
                    // All seven fields are forwarded by position, with OutputFileName before
                    // OutputDirectory. SaveCodeFilesAsync below takes those two in the reverse
                    // order, so match arguments by name when editing either call.
                    return CodeGenerationEffects.GenerateCodeAsync(CodeGenerationServiceContext, generateCodeAsync.Project, generateCodeAsync.Hardware, generateCodeAsync.Unit, generateCodeAsync.Config, generateCodeAsync.OutputFileName, generateCodeAsync.OutputDirectory, generateCodeAsync.TaskId);
                case Command.SaveCodeFilesAsync saveCodeFilesAsync:
                    return CodeGenerationEffects.SaveCodeFilesAsync(CodeGenerationServiceContext, saveCodeFilesAsync.OutputDirectory, saveCodeFilesAsync.OutputFileName, saveCodeFilesAsync.CodeFiles, saveCodeFilesAsync.TaskId);

                // Image session effects.
                case Command.LoadImageDevices:
                    // LoadImageDevices reads nothing from the command and needs only the service
                    // context, yet its effect returns a Task directly instead of going through
                    // WrapAsAsync.
                    return ImageSessionEffects.LoadImageDevices(ImageSessionServiceContext);
                case Command.LoadImageSessions loadImageSessions:
                    return ImageSessionEffects.LoadImageSessions(ImageSessionServiceContext, loadImageSessions.Directory, loadImageSessions.DocumentId);

                // Project service effects.
                case Command.CreateNativeUnitAsync createNativeUnitAsync:
                    return ProjectEffects.CreateNativeUnitAsync(ProjectServiceContext, createNativeUnitAsync.ProjectId, createNativeUnitAsync.Location, createNativeUnitAsync.UnitName, createNativeUnitAsync.MainMethodName, createNativeUnitAsync.Open);
                case Command.LoadH5FileAsUnitAsync loadH5FileAsUnitAsync:
                    return ProjectEffects.LoadH5FileAsUnitAsync(ProjectServiceContext, loadH5FileAsUnitAsync.DocumentId, loadH5FileAsUnitAsync.H5FilePath, loadH5FileAsUnitAsync.X, loadH5FileAsUnitAsync.Y);
                case Command.LoadProjectAsync loadProjectAsync:
                    // LoadProjectAsync is the only project command in this group that carries a
                    // TaskId into its effect.
                    return ProjectEffects.LoadProjectAsync(ProjectServiceContext, loadProjectAsync.ProjectFilePath, loadProjectAsync.TaskId);
                case Command.LoadProjectDefinitionAsync loadProjectDefinitionAsync:
                    return ProjectEffects.LoadProjectDefinitionAsync(ProjectServiceContext, loadProjectDefinitionAsync.ProjectId, loadProjectDefinitionAsync.ProjectFilePath);
                case Command.LoadProjectUnitAsync loadProjectUnitAsync:
                    return ProjectEffects.LoadProjectUnitAsync(ProjectServiceContext, loadProjectUnitAsync.ProjectId, loadProjectUnitAsync.UnitFilePath);
                case Command.SaveNewUnitAsync saveNewUnitAsync:
                    return ProjectEffects.SaveNewUnitAsync(ProjectServiceContext, saveNewUnitAsync.ProjectId, saveNewUnitAsync.Unit, saveNewUnitAsync.FilePath, saveNewUnitAsync.Open);
                case Command.SaveProjectDefinitionAsync saveProjectDefinitionAsync:
                    return ProjectEffects.SaveProjectDefinitionAsync(ProjectServiceContext, saveProjectDefinitionAsync.ProjectFilePath, saveProjectDefinitionAsync.ProjectDefinition);
                case Command.SaveUnitDocumentAsync saveUnitDocumentAsync:
                    return ProjectEffects.SaveUnitDocumentAsync(ProjectServiceContext, saveUnitDocumentAsync.DocumentId, saveUnitDocumentAsync.Unit, saveUnitDocumentAsync.FilePath);

                // Remote deployment effects.
                case Command.DeployAndRunRemoteServerAsync deployAndRunRemoteServerAsync:
                    return RemoteDeploymentEffects.DeployAndRunRemoteServerAsync(RemoteDeploymentServiceContext, deployAndRunRemoteServerAsync.CodeFiles, deployAndRunRemoteServerAsync.Host, deployAndRunRemoteServerAsync.User, deployAndRunRemoteServerAsync.Location, deployAndRunRemoteServerAsync.CommandLine, deployAndRunRemoteServerAsync.TaskId);
                case Command.SaveRemoteServerAsync saveRemoteServerAsync:
                    // Both deployment commands forward the CodeFiles with a TaskId. Saving adds
                    // only a zip file path, while deploying adds the host, user, location and
                    // command line.
                    return RemoteDeploymentEffects.SaveRemoteServerAsync(RemoteDeploymentServiceContext, saveRemoteServerAsync.CodeFiles, saveRemoteServerAsync.ZipFilePath, saveRemoteServerAsync.TaskId);

                // Unit library effects.
                case Command.LoadBuiltInUnitLibrariesAsync loadBuiltInUnitLibrariesAsync:
                    // Both library commands carry the same three fields and differ only in which
                    // effect function they reach.
                    return UnitLibraryEffects.LoadBuiltInUnitLibrariesAsync(UnitLibraryServiceContext, loadBuiltInUnitLibrariesAsync.BuiltInLibraryNames, loadBuiltInUnitLibrariesAsync.CustomLibraryPaths, loadBuiltInUnitLibrariesAsync.TaskId);
                case Command.LoadUnitLibrariesAsync loadUnitLibrariesAsync:
                    return UnitLibraryEffects.LoadUnitLibrariesAsync(UnitLibraryServiceContext, loadUnitLibrariesAsync.BuiltInLibraryNames, loadUnitLibrariesAsync.CustomLibraryPaths, loadUnitLibrariesAsync.TaskId);

                // UI effects.
                case Command.ExecuteUiCommandAsync executeUiCommandAsync:
                    return UnitUiEffects.ExecuteUiCommandAsync(UnitUiServiceContext, executeUiCommandAsync.LinkResults, executeUiCommandAsync.LinkedNodePath, executeUiCommandAsync.UnitNode, executeUiCommandAsync.UiCommand);
                case Command.UpdateUnitUiAsync updateUnitUiAsync:
                    return UnitUiEffects.UpdateUnitUiAsync(UnitUiServiceContext, updateUnitUiAsync.Project, updateUnitUiAsync.Hardware, updateUnitUiAsync.LinkResults);

                // Utility effects.
                case Command.CancelBackgroundTask cancelBackgroundTask:
                    // This branch gets the top-level Context rather than a service context,
                    // because no service is involved. That Context was built with the cancellation
                    // manager override, which the public constructor leaves null.
                    return WrapAsAsync(() => { UtilityEffects.CancelBackgroundTask(Context, cancelBackgroundTask.TaskId); });

                // Validation effects.
                case Command.LinkNewProjectAsync linkNewProjectAsync:
                    return ValidationEffects.LinkNewProjectAsync(ValidationServiceContext, linkNewProjectAsync.Project, linkNewProjectAsync.Hardware, linkNewProjectAsync.TaskId);
                case Command.LinkProjectAsync linkProjectAsync:
                    // Unlike LinkNewProjectAsync, this command passes no TaskId to its effect.
                    return ValidationEffects.LinkProjectAsync(ValidationServiceContext, linkProjectAsync.Project, linkProjectAsync.Hardware);

                // Any other command is ignored, including a null command since no type pattern
                // matches null. Nothing is dispatched, and an already completed task is returned.
                default:
                    return Task.CompletedTask;
            }
        }

        // Effect contexts: the message-dispatching context and one context per service.
        protected EffectContext<Message> Context { get; }
        /// <summary>
        /// These contexts are protected so that an overriding Handle can call effects with the same
        /// contexts. They are set once in the constructor and never replaced.
        /// </summary>
        protected EffectContext<IBoardService, Message> BoardServiceContext { get; }
        protected EffectContext<ICCompilationService, Message> CCompilationServiceContext { get; }
        protected EffectContext<IClipboardSerializationService, Message> ClipboardSerializationServiceContext { get; }
        protected EffectContext<ICodeGenerationService, Message> CodeGenerationServiceContext { get; }
        protected EffectContext<IImageSessionService, Message> ImageSessionServiceContext { get; }
        protected EffectContext<IProjectService, Message> ProjectServiceContext { get; }
        protected EffectContext<IRemoteDeploymentService, Message> RemoteDeploymentServiceContext { get; }
        protected EffectContext<IUnitLibraryService, Message> UnitLibraryServiceContext { get; }
        protected EffectContext<IUnitUiService, Message> UnitUiServiceContext { get; }
        protected EffectContext<IValidationService, Message> ValidationServiceContext { get; }

        // Helper to wrap synchronous effect functions as Tasks.
        protected static Task WrapAsAsync(Action action)
        {
            // The action runs to completion here before the task is returned, so the result is
            // always an already completed task. If the action throws, the exception reaches the
            // caller and no task is returned.
            action();
            return Task.CompletedTask;
        }

        // IDisposable implementation.
        public void Dispose()
        {
            // After this call no more commands reach Handle. This method does nothing to effects
            // that are already running.
            _subscription.Dispose();
        }

        /// <summary>
        /// Held only so that Dispose can end the command subscription made in the constructor.
        /// </summary>
        private readonly IDisposable _subscription;
    }
}
