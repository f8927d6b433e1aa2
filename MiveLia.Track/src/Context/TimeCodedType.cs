namespace MiveLia.Track.Context;

/// <summary>
/// Corresponds to TimeCoded{T} in Brirotra
/// </summary>
public enum TimeCodedType
{
    /// <summary>
    /// Corresponds to TimeCoded{T}.Begin and Length will be derived from next sample's begin time.
    /// </summary>
    TimestampBegin,

    /// <summary>
    /// Corresponds to TimeCoded{T}.Begin and TimeCoded{T}.Lenght
    /// </summary>
    TimestampBeginDuration,

    /// <summary>
    /// Corresponds to TimeCoded{T}.Begin, Length will be 1 / Frequency.
    /// </summary>
    FixedFrequency,

    /// <summary>
    /// Begin is Offset only.
    /// </summary>
    OnlyOffset
}
