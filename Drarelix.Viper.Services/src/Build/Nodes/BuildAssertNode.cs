/*
 * Evaluates an assert node's test expressions against its connected input values and records one
 * combined error when any test evaluates to true. Build returns false until every incoming
 * connection has a value and every declared input is connected.
 */
using System.Text;

using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Parser;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildAssertNode
{
    public static bool Build(LinkedUnit context, Assert node)
    {
        var connections = context.GetConnectionsByTarget(node).ToList();
        if (!connections.All(context.Values.ContainsKey))
        {
            return false;
        }

        if (!node.Inputs.Ids.All(x => connections.Any(y => y.TargetConnectorId.ParameterId.Name == x.Name)))
        {
            return false;
        }

        ExpressionParser parser = new ImunitExpressionParser();

        foreach (var c in connections)
        {
            parser.SetValue(c.TargetConnectorId.ParameterId.Name, context.Values[c]);
        }

        var sb = new StringBuilder();

        foreach (var testId in node.Tests.Ids)
        {
            // Tests without an error message or expression text are skipped.
            if (node.Tests.TryGet(testId, out AssertTest test) && !string.IsNullOrWhiteSpace(test.ErrorMessage) && !string.IsNullOrWhiteSpace(test.ExpressionText))
            {
                // Line breaks are stripped so multi-line expression text is evaluated as a single
                // expression.
                var expr = test.ExpressionText.Replace("\n", "").Replace("\r", "");
                var result = parser.Evaluate(expr);

                // Only a boolean true result counts as a failure; false or any other result adds
                // nothing.
                if (Equals(result, true))
                {
                    var msg = parser.InterpolateString(test.ErrorMessage);
                    sb.AppendLine(msg);
                }
            }
        }

        var errorMessage = sb.ToString().Trim();

        if (!string.IsNullOrEmpty(errorMessage))
        {
            context.Errors.Add(node, new DrarelixException(errorMessage));
        }

        // The node counts as built even when tests fail; failures are reported only through
        // context.Errors.
        return true;
    }
}
