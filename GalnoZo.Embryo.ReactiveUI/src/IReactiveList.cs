namespace GalnoZo.Embryo.ReactiveUI;

/// <summary>
/// Collection view that follows a stream of lists.
/// </summary>
public interface IReactiveList<out T> : IReactiveCollectionView<T>
{
}
