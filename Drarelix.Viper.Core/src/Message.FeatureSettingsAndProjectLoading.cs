/*
 * Defines nested message records for toggling feature settings and for reporting how background
 * project-linking and project-loading tasks ended. Each record passes its own tag constant to the
 * base Message constructor.
 */
using System;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core
{
    public abstract partial record Message
    {
        public sealed record SetExperimentalFeaturesEnabled(bool Enabled): Message(_SetExperimentalFeaturesEnabledTag);
        public sealed record SetGraphUxExecutionProfile(GraphUxExecutionProfile GraphUxExecutionProfile) : Message(_SetGraphUxExecutionProfileTag);
        public sealed record SetShowDefaultConnectors(bool ShowDefaultConnectors) : Message(_SetShowDefaultConnectorsTag);

        #region Project Linking Messages
        /// <summary>
        /// Failure and success outcomes share a BackgroundTaskId, so the receiver can match either
        /// result to the task that produced it.
        /// </summary>
        public sealed record OnLinkNewProjectFailed(BackgroundTaskId TaskId, Exception Exception): Message(_OnLinkNewProjectFailedTag);
        public sealed record OnLinkNewProjectSucceeded(BackgroundTaskId TaskId, LinkResults LinkResults): Message(_OnLinkNewProjectSucceededTag);
        #endregion

        #region Project Loaded Messages
        /// <summary>
        /// The success counterpart is partial, so it may have members declared elsewhere.
        /// </summary>
        public sealed record OnLoadProjectFailed(BackgroundTaskId TaskId, Exception Exception): Message(_OnLoadProjectFailedTag);

        public sealed partial record OnLoadProjectSucceeded(BackgroundTaskId TaskId, LoadProjectResult LoadResult): Message(_OnLoadProjectSucceededTag);
        #endregion
    }
}
