/*
 * Immutable task snapshot; Progress may be null, and State accepts any object, including null.
 */
namespace Drarelix.Viper.Model;

public record BackgroundTask(
    BackgroundTaskId Id,
    string Title,
    string Description,
    double? Progress,
    bool IsCancellable,
    bool IsCancelled,
    object? State
);
