/*
 * Defines every message of an entity slice as a nested record under one abstract base, so an
 * update function can switch on the record type. Each On... report carries the EntityCommand it
 * answers, so a handler can match the report to the command that was run.
 */
namespace GalnoZo.Embryo.Entities;

/// <summary>
/// Messages for one entity slice: requests (Load, Create, Update, Delete, ClearAllErrors) and the
/// reports of the effects that run the matching commands.
/// </summary>
public abstract record EntityMessage
{
    public sealed record Load : EntityMessage;

    public sealed record OnLoadStarted(EntityCommand.Load Command) : EntityMessage;

    /// <summary>
    /// Record equality compares Entities by reference, so two reports holding equal pairs in
    /// different sequence objects are not equal.
    /// </summary>
    public sealed record OnLoadSucceeded<TId, TEntity>(
        EntityCommand.Load Command,
        IEnumerable<(TId Id, TEntity Entity)> Entities) : EntityMessage;

    public sealed record OnLoadFailed(EntityCommand.Load Command, Exception Exception) : EntityMessage;

    public sealed record Create<TEntityInput>(TEntityInput Input) : EntityMessage;

    /// <summary>
    /// The records are generic, so a handler matching on a pattern such as
    /// OnCreateStarted&lt;TEntityInput&gt; sees only messages built with exactly the same type
    /// arguments.
    /// </summary>
    public sealed record OnCreateStarted<TEntityInput>(EntityCommand.Create<TEntityInput> Command) : EntityMessage;

    public sealed record OnCreateSucceeded<TId, TEntity, TEntityInput>(
        EntityCommand.Create<TEntityInput> Command,
        TId Id,
        TEntity Entity) : EntityMessage;

    public sealed record OnCreateFailed<TEntityInput>(
        EntityCommand.Create<TEntityInput> Command,
        Exception Exception) : EntityMessage;

    public sealed record Update<TId, TEntity>(TId Id, TEntity Entity) : EntityMessage;

    public sealed record OnUpdateStarted<TId, TEntity>(EntityCommand.Update<TId, TEntity> Command) : EntityMessage;

    public sealed record OnUpdateSucceeded<TId, TEntity>(
        EntityCommand.Update<TId, TEntity> Command,
        TEntity Entity) : EntityMessage;

    public sealed record OnUpdateFailed<TId, TEntity>(
        EntityCommand.Update<TId, TEntity> Command,
        Exception Exception) : EntityMessage;

    public sealed record Delete<TId>(TId Id) : EntityMessage;

    public sealed record OnDeleteStarted<TId>(EntityCommand.Delete<TId> Command) : EntityMessage;

    public sealed record OnDeleteSucceeded<TId>(EntityCommand.Delete<TId> Command) : EntityMessage;

    public sealed record OnDeleteFailed<TId>(EntityCommand.Delete<TId> Command, Exception Exception) : EntityMessage;

    /// <summary>
    /// Carries no data, so any two ClearAllErrors messages are equal.
    /// </summary>
    public sealed record ClearAllErrors : EntityMessage;
}
