/*
 * Drives UpdateEntityState through the life of create, update and delete requests on an entity
 * state held inside an app state record. Each message returns a new ActionContext. Request
 * messages emit an EntityCommand wrapped in AppCommand, and started messages add that command to
 * RunningCommands. Succeeded or failed messages remove the command again, and then either change
 * the entities or record an error.
 */
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;

namespace Embryo.Tests;

public class EntityActionsTests
{
    private record AppState(EntityState<int, string, string> People);

    private record AppCommand(EntityCommand Command);

    /// <summary>
    /// The getter and setter let the entity update read and replace People inside AppState. The
    /// last lambda wraps each emitted EntityCommand in the app's command type.
    /// </summary>
    private static ActionContext<AppState, AppCommand> Update(ActionContext<AppState, AppCommand> context, EntityMessage message) =>
        context.UpdateEntityState(message, s => s.People, (s, p) => s with { People = p }, c => new AppCommand(c));

    private static ActionContext<AppState, AppCommand> Start(EntityState<int, string, string> people = null) =>
        new(new AppState(people ?? new EntityState<int, string, string>()));

    [Fact]
    public void Create_EmitsTheCommand_ThenTracksStartedAndSucceeded()
    {
        // The create request only emits the command; the entity appears once OnCreateSucceeded
        // supplies key 1.
        var requested = Update(Start(), new EntityMessage.Create<string>("ann"));
        var command = (EntityCommand.Create<string>)Assert.Single(requested.Commands).Command;
        Assert.Equal("ann", command.Input);

        var started = Update(requested, new EntityMessage.OnCreateStarted<string>(command));
        Assert.Equal(new EntityCommand[] { command }, started.State.People.RunningCommands);

        var created = Update(started, new EntityMessage.OnCreateSucceeded<int, string, string>(command, 1, "ann"));
        Assert.Empty(created.State.People.RunningCommands);
        Assert.Equal("ann", created.State.People.Entities.Entities[1]);
    }

    [Fact]
    public void Update_WhenFailed_KeepsTheEntityAndRecordsTheError_UntilCleared()
    {
        var people = new EntityState<int, string, string>() with { Entities = new EntityCollection<int, string>().Add(1, "ann") };
        var requested = Update(Start(people), new EntityMessage.Update<int, string>(1, "bob"));
        var command = (EntityCommand.Update<int, string>)Assert.Single(requested.Commands).Command;
        var error = new IOException("disk");

        var started = Update(requested, new EntityMessage.OnUpdateStarted<int, string>(command));
        // A failed update must leave the stored value as "ann" and keep the exception in Errors.
        var failed = Update(started, new EntityMessage.OnUpdateFailed<int, string>(command, error));

        Assert.Empty(failed.State.People.RunningCommands);
        Assert.Equal("ann", failed.State.People.Entities.Entities[1]);
        Assert.Equal(error, Assert.Single(failed.State.People.Errors).Exception);

        var cleared = Update(failed, new EntityMessage.ClearAllErrors());
        Assert.Empty(cleared.State.People.Errors);
        // Clearing when no errors are left returns the very same context, so no new state is
        // produced.
        Assert.Same(cleared, Update(cleared, new EntityMessage.ClearAllErrors()));
    }

    [Fact]
    public void Delete_WhenSucceeded_RemovesTheEntity()
    {
        var people = new EntityState<int, string, string>() with { Entities = new EntityCollection<int, string>().Add(1, "ann") };
        // The delete command is built directly, so the test starts at OnDeleteStarted without a
        // request message.
        var command = new EntityCommand.Delete<int>(1);

        var started = Update(Start(people), new EntityMessage.OnDeleteStarted<int>(command));
        Assert.Single(started.State.People.RunningCommands);

        var deleted = Update(started, new EntityMessage.OnDeleteSucceeded<int>(command));
        Assert.Equal(0, deleted.State.People.Entities.Count);
        Assert.Empty(deleted.State.People.RunningCommands);
    }
}
