namespace GalnoZo.Embryo.Entities;

/// <summary>
/// Work on an entity store, emitted by EntityActions for the app's effects to carry out. The effect
/// reports back with the On... messages of EntityMessage, passing the command it ran.
/// </summary>
public abstract record EntityCommand
{
    public sealed record Load : EntityCommand;

    public sealed record Create<TEntityInput>(TEntityInput Input) : EntityCommand;

    public sealed record Update<TId, TEntity>(TId Id, TEntity Entity) : EntityCommand;

    public sealed record Delete<TId>(TId Id) : EntityCommand;
}
