/*
 * Checks the message loop of Program.Create on a HistoricalScheduler, which runs nothing until
 * Start is called.
 */
using System.Reactive.Concurrency;
using GalnoZo.Embryo.App;
using GalnoZo.Embryo.Core;

namespace Embryo.Tests;

public class ProgramTests
{
    [Fact]
    public void Loop_RunsEachStepOnTheScheduler_AndQueuesMessagesSentFromCommands()
    {
        var scheduler = new HistoricalScheduler();
        var log = new List<string>();
        var program = Program.Create<int, int, string>(
            () => new ActionContext<int, string>(0).WithCommand("init"),
            (context, message) => context.WithState(context.State + message).WithCommand("cmd" + message),
            scheduler);

        program.States.Subscribe(s => log.Add("S" + s));
        program.Messages.Subscribe(m => log.Add("M" + m));
        program.Commands.Subscribe(c =>
        {
            log.Add("C:" + c);

            if (c == "cmd1")
            {
                program.DispatchMessage(10);
                log.Add("sent 10");
            }
        });

        program.DispatchMessage(1);
        Assert.Empty(log);

        scheduler.Start();

        // The initial state and command come first. For each message the new state is published
        // before the message and its command. The message 10, sent from inside the cmd1 handler,
        // waits until that handler returns, which is why "sent 10" comes before S11.
        Assert.Equal(
            new[] { "S0", "C:init", "S1", "M1", "C:cmd1", "sent 10", "S11", "M10", "C:cmd10" },
            log);
    }
}
