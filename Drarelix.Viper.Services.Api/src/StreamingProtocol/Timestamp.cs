/*
 * Start is a 64-bit value and Duration a 32-bit one; the record compares by value.
 */
namespace Drarelix.Viper.Services.Api.StreamingProtocol;

public sealed record Timestamp(long Start, int Duration);
