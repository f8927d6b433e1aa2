namespace MiveLia.Modules.Timeline.ViewModels.Documents;

/// <summary>
/// The values run from 0 in declaration order, so Unknown is the enum's default value.
/// </summary>
public enum RemotePayloadChangeType
{
    /// <summary>
    /// Unkown change type, e.g. more than one property got changed
    /// </summary>
    Unknown,
    /// <summary>
    /// A property, e.g. title or description, was modified except file path
    /// </summary>
    Modified, 
    /// <summary>
    /// A file got moved/renamed
    /// </summary>
    Moved,
    /// <summary>
    /// A file got deleted
    /// </summary>
    Deleted
}
