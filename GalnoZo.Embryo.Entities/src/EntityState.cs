/*
 * Reducer helpers for one entity slice: each method returns a copy made with a record with
 * expression, changing the entities, the running command list and the error list. A command is
 * added to RunningCommands when started and removed again by the matching success or failure
 * method, which for failures also records it with its exception in Errors.
 */
using System.Collections.Immutable;

namespace GalnoZo.Embryo.Entities;

/// <summary>
/// One entity slice of the app state: the entities, the commands running on them, and the errors
/// of commands that failed. Immutable; every change returns a new state, and a change that changes
/// nothing returns this one.
/// </summary>
public record EntityState<TId, TEntity, TInput>(
    EntityCollection<TId, TEntity> Entities,
    IImmutableList<EntityCommand> RunningCommands,
    IImmutableList<(EntityCommand Command, Exception Exception)> Errors
)
{
    public EntityState()
        : this(
            EntityCollection<TId, TEntity>.Empty,
            ImmutableList<EntityCommand>.Empty,
            ImmutableList<(EntityCommand, Exception)>.Empty) { }

    public EntityState<TId, TEntity, TInput> OnCommandStarted(EntityCommand command)
    {
        // ImmutableList allows duplicates, and Remove takes out only the first equal item; records
        // compare by value, so two Load commands count as the same command.
        return this with { RunningCommands = RunningCommands.Add(command) };
    }

    public EntityState<TId, TEntity, TInput> OnCommandFailed(EntityCommand command, Exception exception)
    {
        return this with
        {
            RunningCommands = RunningCommands.Remove(command),
            Errors = Errors.Add((command, exception))
        };
    }

    /// <summary>
    /// The loaded entities replace the ones held.
    /// </summary>
    public EntityState<TId, TEntity, TInput> OnLoadSucceeded(
        EntityCommand.Load load,
        IEnumerable<(TId Id, TEntity Entity)> entities)
    {
        return this with
        {
            Entities = Entities.Clear().AddRange(entities),
            RunningCommands = RunningCommands.Remove(load)
        };
    }

    public EntityState<TId, TEntity, TInput> OnCreateSucceeded(
        EntityCommand.Create<TInput> create,
        TId id,
        TEntity entity)
    {
        // Create uses SetOrAdd with the id the effect reports, whereas OnUpdateSucceeded uses Set
        // with the Id stored in the update command.
        return this with
        {
            Entities = Entities.SetOrAdd(id, entity),
            RunningCommands = RunningCommands.Remove(create)
        };
    }

    public EntityState<TId, TEntity, TInput> OnUpdateSucceeded(
        EntityCommand.Update<TId, TEntity> update,
        TEntity entity)
    {
        return this with
        {
            Entities = Entities.Set(update.Id, entity),
            RunningCommands = RunningCommands.Remove(update)
        };
    }

    public EntityState<TId, TEntity, TInput> OnDeleteSucceeded(EntityCommand.Delete<TId> delete)
    {
        return this with
        {
            Entities = Entities.Remove(delete.Id),
            RunningCommands = RunningCommands.Remove(delete)
        };
    }

    public EntityState<TId, TEntity, TInput> ClearAllErrors()
    {
        // Returning this when no errors are stored keeps the same reference, so a reference
        // comparison sees no change.
        return Errors.Count == 0 ? this : this with { Errors = Errors.Clear() };
    }
}
