/*
 * Exposes one effect that asks the effect context to cancel a background task by its id.
 */
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core.Effects
{
    public static class UtilityEffects
    {
        public static void CancelBackgroundTask(EffectContext<Message> context, BackgroundTaskId taskId)
            => context.Cancel(taskId);
    }
}
