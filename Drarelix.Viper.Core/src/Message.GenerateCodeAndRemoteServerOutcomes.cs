/*
 * Nested sealed records reporting how code generation and remote server deploy-and-run background
 * tasks ended, each passing its own tag constant to the base Message constructor and carrying the
 * BackgroundTaskId of the task it reports on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Brirotra;
using System.Collections.Immutable;
#nullable enable

namespace Drarelix.Viper.Core
{
    public abstract partial record Message
    {
        public sealed record OnGenerateCodeCancelled( BackgroundTaskId TaskId ) : Message(_OnGenerateCodeCancelledTag);
        /// <summary>
        /// Carries the exception that ended code generation alongside the task id.
        /// </summary>
        public sealed record OnGenerateCodeFailed( BackgroundTaskId TaskId, Exception Exception ) : Message(_OnGenerateCodeFailedTag);
        /// <summary>
        /// Success carries the generated files and referenced packages as immutable lists, together
        /// with the GraphExecutionContext.
        /// </summary>
        public sealed record OnGenerateCodeSucceeded( BackgroundTaskId TaskId, IImmutableList<CodeFile> CodeFiles, GraphExecutionContext GraphExecutionContext, IImmutableList<CodePackage> ReferencedPackages ) : Message(_OnGenerateCodeSucceededTag);
        public sealed partial record OnRunCCodeCancelled(BackgroundTaskId TaskId) : Message(_OnRunCCodeCancelledTag);
        public sealed record OnDeployAndRunRemoteServerSucceeded(BackgroundTaskId TaskId) : Message(_OnDeployAndRunRemoteServerSucceededTag);
        public sealed record OnDeployAndRunRemoteServerCancelled(BackgroundTaskId TaskId) : Message(_OnDeployAndRunRemoteServerCancelledTag);
        /// <summary>
        /// Deploy-and-run failure keeps the thrown exception with the task id.
        /// </summary>
        public sealed record OnDeployAndRunRemoteServerFailed(BackgroundTaskId TaskId, Exception Exception) : Message(_OnDeployAndRunRemoteServerFailedTag);
	}
} // namespace Drarelix.Viper.Core
