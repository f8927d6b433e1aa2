/*
 * Defines the messages that background tasks send when running C code, saving code files or saving
 * a remote server ends in success, failure or cancellation. Each record passes its own tag
 * constant from the Message base to the base constructor. Each carries the BackgroundTaskId of the
 * task that produced it, so a receiver can match the outcome to the task it started. Failure
 * records hold the thrown Exception, success records hold the task's result, and the explicit
 * Deconstruct methods let handlers match positionally, as in OnRunCCodeFailed(var id, var ex).
 */
using System;
using System.Collections.Immutable;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api.Interop;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record OnRunCCodeCancelled
        : Message;

    /// <summary>
    /// The constructor fixes the tag, and the init accessors let a with-expression replace TaskId
    /// or Exception while keeping that tag, because the record copy constructor copies the base
    /// state as well.
    /// </summary>
    public sealed record OnRunCCodeFailed
        : Message
    {
        public OnRunCCodeFailed(BackgroundTaskId TaskId, Exception Exception)
            : base(_OnRunCCodeFailedTag)
        {
            this.TaskId = TaskId;
            this.Exception = Exception;
        }

        public BackgroundTaskId TaskId
        {
            get;
            init;
        }

        public Exception Exception
        {
            get;
            init;
        }

        /// <summary>
        /// The out parameters follow the constructor's parameter order, so a positional pattern
        /// reads in the same order as construction.
        /// </summary>
        public void Deconstruct(out BackgroundTaskId TaskId, out Exception Exception)
        {
            TaskId = this.TaskId;
            Exception = this.Exception;
        }
    }

    /// <summary>
    /// Only the session reference is stored, so equality checks and with-copies of this message
    /// share the same IPreprocessingSession object.
    /// </summary>
    public sealed record OnRunCCodeSucceeded
        : Message
    {
        public OnRunCCodeSucceeded(
            BackgroundTaskId TaskId,
            IPreprocessingSession PreprocessingSession)
            : base(_OnRunCCodeSucceededTag)
        {
            this.TaskId = TaskId;
            this.PreprocessingSession = PreprocessingSession;
        }

        public BackgroundTaskId TaskId
        {
            get;
            init;
        }

        public IPreprocessingSession PreprocessingSession
        {
            get;
            init;
        }

        public void Deconstruct(out BackgroundTaskId TaskId, out IPreprocessingSession PreprocessingSession)
        {
            TaskId = this.TaskId;
            PreprocessingSession = this.PreprocessingSession;
        }
    }

    public sealed record OnSaveCodeFilesFailed
        : Message
    {
        public OnSaveCodeFilesFailed(BackgroundTaskId TaskId, Exception Exception)
            : base(_OnSaveCodeFilesFailedTag)
        {
            this.TaskId = TaskId;
            this.Exception = Exception;
        }

        public BackgroundTaskId TaskId
        {
            get;
            init;
        }

        public Exception Exception
        {
            get;
            init;
        }

        public void Deconstruct(out BackgroundTaskId TaskId, out Exception Exception)
        {
            TaskId = this.TaskId;
            Exception = this.Exception;
        }
    }

    /// <summary>
    /// Record equality compares FilePaths with the list's own Equals, and ImmutableList&lt;T&gt;
    /// does not override it, so two messages whose lists hold the same paths but are separate list
    /// objects compare unequal.
    /// </summary>
    public sealed record OnSaveCodeFilesSucceeded
        : Message
    {
        public OnSaveCodeFilesSucceeded(
            BackgroundTaskId TaskId,
            IImmutableList<FileSystemPath> FilePaths)
            : base(_OnSaveCodeFilesSucceededTag)
        {
            this.TaskId = TaskId;
            this.FilePaths = FilePaths;
        }

        public BackgroundTaskId TaskId
        {
            get;
            init;
        }

        public IImmutableList<FileSystemPath> FilePaths
        {
            get;
            init;
        }

        public void Deconstruct(out BackgroundTaskId TaskId, out IImmutableList<FileSystemPath> FilePaths)
        {
            TaskId = this.TaskId;
            FilePaths = this.FilePaths;
        }
    }

    /// <summary>
    /// The positional form generates the TaskId property and a Deconstruct like the hand-written
    /// records above, and it still passes the tag to the base.
    /// </summary>
    public sealed record OnSaveRemoteServerCancelled(BackgroundTaskId TaskId)
        : Message(_OnSaveRemoteServerCancelledTag);

    public sealed record OnSaveRemoteServerFailed
        : Message
    {
        public OnSaveRemoteServerFailed(BackgroundTaskId TaskId, Exception Exception)
            : base(_OnSaveRemoteServerFailedTag)
        {
            this.TaskId = TaskId;
            this.Exception = Exception;
        }

        public BackgroundTaskId TaskId
        {
            get;
            init;
        }

        public Exception Exception
        {
            get;
            init;
        }

        public void Deconstruct(out BackgroundTaskId TaskId, out Exception Exception)
        {
            TaskId = this.TaskId;
            Exception = this.Exception;
        }
    }

    public sealed partial record OnSaveRemoteServerSucceeded(BackgroundTaskId TaskId)
        : Message(_OnSaveRemoteServerSucceededTag);
}
