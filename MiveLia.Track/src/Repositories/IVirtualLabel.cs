namespace MiveLia.Track.Repositories;

/// <summary>
/// A label produced live by a virtual label track; its bounds may still move.
/// </summary>
public interface IVirtualLabel : ILabel
{
}
