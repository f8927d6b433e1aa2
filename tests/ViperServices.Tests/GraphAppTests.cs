using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace ViperServices.Tests;

public class GraphAppTests
{
    [Fact]
    public void ProjectIsLoadedValidatedGeneratedAndCompiledWithGcc()
    {
        using var app = new GraphApp().Open();
        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        Assert.NotNull(app.Project.LinkResults);

        app.Send(new Message.ExecuteGraph());
        app.WaitFor(a => a.Commands.OfType<Command.CompileCCodeAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);

        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
    }
}
