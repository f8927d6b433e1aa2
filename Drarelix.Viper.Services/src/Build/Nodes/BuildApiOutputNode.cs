/*
 * Turns an API output node into an output parameter of the function built for its linked scope.
 * Build throws if nothing feeds the node's value input, and returns false until that connection
 * has a value. When the scope function has no statements yet, it copies the value into a new
 * buffer tensor through the copy unit. It does the same for timestamps when tracking is on and the
 * scope input and output differ. The parameter name is the node's source parameter name converted
 * to lower snake case.
 */
using System.Text;
using Drarelix.Viper.Object;

using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildApiOutputNode
{
    private const string CopyUnitName = "Drarelix.Units.Base.Copy";

    public static bool Build(LinkedUnit context, ApiOutput node)
    {
        List<Connection> connectionsIn = context
            .GetConnectionsByTarget(node)
            .Where(x => x.TargetConnectorId.ParameterId.Name == "value")
            .ToList();

        if (!connectionsIn.Any())
        {
            throw new Exception("Parameter node not connected!");
        }

        // Returning false leaves the node unbuilt because the incoming value has not been computed
        // yet.
        if (!connectionsIn.All(x => context.Values.ContainsKey(x)))
        {
            return false;
        }

        // Single parameter destination for now
        Connection connIn = connectionsIn.Single();
        ITensor dataIn = (ITensor)context.Values[connIn];

        var localScope = context.GetLinkedScope(node);

        // ToLowerSnakeCase returns null for a null or whitespace name, which selects the
        // "data_out" fallback.
        string varName = ToLowerSnakeCase(node.SourceParameterName) ?? "data_out";

        // When input and output are the same object, the timestamps parameter is removed from the
        // input instead of being declared as a separate output.
        bool usesScope = localScope.Input == localScope.Output;
        bool usesTimestamps = context.Linker.Options.EnableTimestampTracking && localScope.Timestamps != null;

        if (usesScope && usesTimestamps)
        {
            var param = localScope.Input.Parameters.SingleOrDefault(x => x.Assignment == localScope.Timestamps);
            localScope.Input.RemoveParameter(param);
        }

        // With an empty body the output would be the input tensor itself; the copy gives the
        // output its own buffer and sets dataIn to that buffer.
        if (localScope.Function.Body.Count == 0)
        {
            ITensor tensor = new Tensor(dataIn.Shape, dataIn.Type, MemorySegment.Buffer);

            localScope.Function.CallFunctionUnit(context.Linker.UnitResolver, CopyUnitName, ("input", dataIn), ("output", tensor));

            dataIn = tensor;

            if (usesTimestamps && !usesScope)
            {
                var timestampsCopy = new Tensor(localScope.Timestamps.Shape, localScope.Timestamps.Type, MemorySegment.Buffer);

                localScope.Function.CallFunctionUnit(context.Linker.UnitResolver, CopyUnitName, ("input", localScope.Timestamps), ("output", timestampsCopy));

                localScope.Timestamps = timestampsCopy;
            }
        }

        if (localScope.Function is StatementListFunction statementListFunction)
        {
            statementListFunction.DeclareOutputParameter(varName, dataIn, node.Description);

            if (usesTimestamps && !usesScope)
            {
                // Skips the timestamp output if some parameter already holds these timestamps.
                if (statementListFunction.Parameters.All(x => x.Assignment != localScope.Timestamps))
                {
                    statementListFunction.DeclareOutputParameter(varName + "_time", localScope.Timestamps, "Output timestamps for " + varName);
                }
            }
        }

        return true;
    }

    private static string ToLowerSnakeCase(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Only these characters are kept. A leading digit gets an underscore prefix, and each run
        // of other characters collapses to one underscore. For example, " My Value-2 " becomes
        // "my_value_2" and "3d" becomes "_3d".
        var validSet = "abcdefghijklmnopqrstuvwxyz_0123456789";

        var builder = new StringBuilder();
        var lastUnderscore = false;

        string t = text.Trim().ToLower();
        for (int i = 0; i < t.Length; i++)
        {
            char c = t[i];

            if (builder.Length == 0 && char.IsDigit(c))
            {
                builder.Append("_");
                lastUnderscore = true;
            }

            if (validSet.Contains(c))
            {
                builder.Append(c);
                lastUnderscore = false;
            }
            else
            {
                if (!lastUnderscore)
                {
                    builder.Append("_");
                    lastUnderscore = true;
                }
            }
        }

        return builder.ToString();
    }
}
