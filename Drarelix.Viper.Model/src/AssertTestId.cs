/*
 * Wraps an int so assert-test IDs are not interchangeable with other integers.
 */
namespace Drarelix.Viper.Model;

public readonly record struct AssertTestId(int Id);
