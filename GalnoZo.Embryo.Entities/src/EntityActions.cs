/*
 * Turns entity messages into either a queued command or a change to one slice of the application
 * state. Request messages (Load, Create, Update, Delete) only attach an EntityCommand, converted
 * to the app's command type by wrapCommand, and leave the state alone. Started, succeeded and
 * failed messages, plus ClearAllErrors, change the state instead. For these, the private overload
 * reads the entity state with getEntityState, applies the matching EntityState method, and writes
 * the result back with setEntityState. Any message matching no arm returns the context untouched.
 */
using GalnoZo.Embryo.Core;

namespace GalnoZo.Embryo.Entities;

public static class EntityActions
{
    /// <summary>
    /// The generic arms only match messages closed over exactly this method's TId, TEntity and
    /// TEntityInput. For example, with TEntityInput set to one input type, a Create message built
    /// with a different input type matches no arm. It falls to the discard and produces neither a
    /// command nor a state change.
    /// </summary>
    public static ActionContext<TAppState, TAppCommand> UpdateEntityState<
        TAppState,
        TAppCommand,
        TId,
        TEntity,
        TEntityInput
    >(
        this ActionContext<TAppState, TAppCommand> context,
        EntityMessage message,
        Func<TAppState, EntityState<TId, TEntity, TEntityInput>> getEntityState,
        Func<
            TAppState,
            EntityState<TId, TEntity, TEntityInput>,
            TAppState
        > setEntityState,
        Func<EntityCommand, TAppCommand> wrapCommand
    )
    {
        // Request arms never touch state. Progress and errors are recorded only when the matching
        // lifecycle message comes back, such as OnLoadStarted, then OnLoadSucceeded or
        // OnLoadFailed. The started and failed arms for all four operations share
        // EntityState.OnCommandStarted and OnCommandFailed. They differ only in the command object
        // they pass.
        return message switch
        {
            EntityMessage.Load
                => context.WithCommand(wrapCommand(new EntityCommand.Load())),
            EntityMessage.OnLoadStarted(var load)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandStarted(load)
                ),
            EntityMessage.OnLoadSucceeded<TId, TEntity>(var load, var entities)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnLoadSucceeded(load, entities)
                ),
            EntityMessage.OnLoadFailed(var load, var e)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandFailed(load, e)
                ),

            EntityMessage.Create<TEntityInput>(var input)
                => context.WithCommand(
                    wrapCommand(new EntityCommand.Create<TEntityInput>(input))
                ),
            EntityMessage.OnCreateStarted<TEntityInput>(var create)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandStarted(create)
                ),
            EntityMessage.OnCreateSucceeded<TId, TEntity, TEntityInput>(
                var create,
                var id,
                var entity
            )
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCreateSucceeded(create, id, entity)
                ),
            EntityMessage.OnCreateFailed<TEntityInput>(var create, var e)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandFailed(create, e)
                ),

            EntityMessage.Update<TId, TEntity>(var id, var entity)
                => context.WithCommand(
                    wrapCommand(new EntityCommand.Update<TId, TEntity>(id, entity))
                ),
            EntityMessage.OnUpdateStarted<TId, TEntity>(var update)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandStarted(update)
                ),
            EntityMessage.OnUpdateSucceeded<TId, TEntity>(var update, var entity)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnUpdateSucceeded(update, entity)
                ),
            EntityMessage.OnUpdateFailed<TId, TEntity>(var update, var e)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandFailed(update, e)
                ),

            EntityMessage.Delete<TId>(var id)
                => context.WithCommand(wrapCommand(new EntityCommand.Delete<TId>(id))),
            EntityMessage.OnDeleteStarted<TId>(var delete)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandStarted(delete)
                ),
            EntityMessage.OnDeleteSucceeded<TId>(var delete)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnDeleteSucceeded(delete)
                ),
            EntityMessage.OnDeleteFailed<TId>(var delete, var e)
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.OnCommandFailed(delete, e)
                ),

            EntityMessage.ClearAllErrors
                => context.UpdateEntityState(
                    getEntityState,
                    setEntityState,
                    s => s.ClearAllErrors()
                ),

            _ => context
        };
    }

    /// <summary>
    /// Applies one pure EntityState transition to the slice of app state selected by the two
    /// accessor delegates. It returns a context carrying the rebuilt app state, or the same context
    /// when nothing changed.
    /// </summary>
    private static ActionContext<TAppState, TAppCommand> UpdateEntityState<
        TAppState,
        TAppCommand,
        TId,
        TEntity,
        TEntityInput
    >(
        this ActionContext<TAppState, TAppCommand> context,
        Func<TAppState, EntityState<TId, TEntity, TEntityInput>> getEntityState,
        Func<
            TAppState,
            EntityState<TId, TEntity, TEntityInput>,
            TAppState
        > setEntityState,
        Func<
            EntityState<TId, TEntity, TEntityInput>,
            EntityState<TId, TEntity, TEntityInput>
        > update
    )
    {
        var appState = context.State;
        var entityState = getEntityState(appState);
        // The update delegate must return a new EntityState rather than mutate the one it
        // receives. Otherwise the comparison below cannot detect the change.
        var newEntityState = update(entityState);

        // When the transition yields a state equal to the old one under !=, setEntityState and
        // WithState are both skipped. The app state is then not rebuilt for a no-op, such as
        // clearing errors when none exist.
        if (newEntityState != entityState)
        {
            // setEntityState receives the original appState, so it must copy every field except
            // the entity slice unchanged.
            var newAppState = setEntityState(appState, newEntityState);
            return context.WithState(newAppState);
        }

        // The caller gets back the exact context instance it passed in.
        return context;
    }
}
