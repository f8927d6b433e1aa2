/*
 * Watches every state for projects that need linking and dispatches a LinkProject message for
 * each, keyed by Id, without repeating it while that project stays the same.
 */
using System;
using System.Reactive.Linq;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.App;

#nullable enable

public class ValidationController : IDisposable
{
    private readonly IDisposable _subscription;

    public ValidationController(
        IObservable<State> state,
        Action<Message> dispatch)
    {
        // Each state's projects are split into one stream per Id. A project passes only while
        // NeedsLinking is true and IsLinking is false. DistinctUntilChanged then drops any project
        // equal to the last one that passed, so project A unchanged across three states yields a
        // single LinkProject(A).
        var projectsThatNeedLinking = state.SelectMany(s => s.Projects.Values)
            .GroupBy(p => p.Id)
            .SelectMany(g => g
                .Where(p => p is { NeedsLinking: true, IsLinking: false })
                .DistinctUntilChanged()
                .Select(p => p.Id));

        _subscription = projectsThatNeedLinking
            .Subscribe(id =>
            {
                dispatch(new Message.LinkProject(id));
            });
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
