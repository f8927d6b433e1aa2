/*
 * Distinct int wrapper, so task IDs and assert-test IDs cannot be swapped.
 */
namespace Drarelix.Viper.Model;

public readonly record struct BackgroundTaskId(int Id);
