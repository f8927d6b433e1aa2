/*
 * Pairs a loaded unit with its last-modified time, compared by value as a record.
 */
using Drarelix.Viper.Model;
namespace Drarelix.Viper.Services.Api;

public sealed record LoadUnitResult(Unit Unit, DateTime LastModified);
