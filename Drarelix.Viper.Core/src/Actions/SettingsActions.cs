/*
 * Updates user and feature settings in the immutable State, with each method returning a new
 * ActionContext built from `with` copies. The two feature toggles rebuild BuiltInNodeLibrary from
 * scratch out of the stored BuiltInUnitLibraries. In each toggle, the flag being changed comes
 * from the argument and the other flag comes from state, so the node library matches the pair of
 * flags that ends up stored.
 */
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core.Actions;
public static class SettingsActions
{
    public static ActionContext<State, Command> SetShowDefaultConnectors(this ActionContext<State, Command> context, bool showDefaultConnectors)
    {
        // The updated context, whose state already holds the new flag, is then passed to
        // ResetShowConnectorOverrides, so that step sees the new default rather than the old one.
        var userSettings = context.State.UserSettings with { ShowDefaultConnectors = showDefaultConnectors };
        var state1 = context.State with { UserSettings = userSettings };
        var context1 = context.WithState(state1);
        return context1.ResetShowConnectorOverrides();
    }

    public static ActionContext<State, Command> SetGraphUxExecutionProfile(
        this ActionContext<State, Command> context,
        GraphUxExecutionProfile graphUxExecutionProfile)
    {
        var userSettings = context.State.UserSettings with { GraphUxExecutionProfile = graphUxExecutionProfile };
        var state1 = context.State with { UserSettings = userSettings };
        return context.WithState(state1);
    }

    public static ActionContext<State, Command> SetExperimentalFeaturesEnabled(this ActionContext<State, Command> context, bool enabled)
    {
        var state = context.State;
        // Starts from an empty library holding only the built-in nodes, then folds in each loaded
        // unit library in turn. Each fold passes the new experimental flag together with the
        // stored development flag.
        var nodeLibrary = state.BuiltInUnitLibraries.Select(x => x.Value)
                               .Aggregate(NodeLibrary.Empty.AddBuiltInNodes(),
                                          (nodeLib, lib) => nodeLib.AddUnitLibrary(lib, enabled, state.DevelopmentFeaturesEnabled));
        if (state.DevelopmentFeaturesEnabled)
            nodeLibrary = nodeLibrary.AddDevelopmentNodes();
        return context.WithState(state with
        {
            ExperimentalFeaturesEnabled = enabled,
            BuiltInNodeLibrary = nodeLibrary
        });
    }

    public static ActionContext<State, Command> SetDevelopmentFeaturesEnabled(this ActionContext<State, Command> context, bool enabled)
    {
        var state = context.State;
        // Same rebuild as the experimental setter, but driven by the stored experimental flag and
        // the new development flag.
        var nodeLibrary = state.BuiltInUnitLibraries.Select(x => x.Value)
                               .Aggregate(NodeLibrary.Empty.AddBuiltInNodes(),
                                          (nodeLib, lib) => nodeLib.AddUnitLibrary(lib, state.ExperimentalFeaturesEnabled, enabled));

        // Development nodes are added here, in the experimental setter and in the load handler,
        // so all paths must agree on this step.
        if (enabled)
            nodeLibrary = nodeLibrary.AddDevelopmentNodes();

        return context.WithState(state with
        {
            DevelopmentFeaturesEnabled = enabled,
            BuiltInNodeLibrary = nodeLibrary
        });
    }

}
