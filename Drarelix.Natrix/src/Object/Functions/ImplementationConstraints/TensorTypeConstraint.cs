/*
 * Restricts the value type of one named tensor to a set of allowed types parsed from short names;
 * an empty set accepts any type. Validate and ToString each resolve the tensor through the parser
 * on every call.
 */
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

public class TensorTypeConstraint : ImplementationConstraint
{
    /// <summary>
    /// Tensor name to apply the constraint at
    /// </summary>
    public string TensorName { get; }

    public ISet<ValueType> Types { get; }

    public TensorTypeConstraint(string tensor, IEnumerable<string> types)
    {
        TensorName = tensor;
        Types = new HashSet<ValueType>();
        foreach (var utype in types)
        {
            // Blank entries are skipped rather than rejected, so a list made only of blanks gives
            // an empty set that accepts every type.
            if (string.IsNullOrWhiteSpace(utype))
            {
                continue;
            }
            if (!utype.TryParseShortName(out ValueType vt))
            {
                // An unrecognised short name throws DrarelixException while the constraint is
                // being built, before any validation runs.
                throw new DrarelixException("Unknown value type " + utype);
            }
            Types.Add(vt);
        }
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        var tensor = ResolveTensor(parser, TensorName);
        if (Types.Count != 0 && !Types.Contains(tensor.Type))
        {
            return ConstraintResult.Failed;
        }
        return ConstraintResult.Accepted;
    }

    public override string ToString(IExpressionParser parser)
    {
        var tensor = ResolveTensor(parser, TensorName);
        if (Types.Count != 0)
        {
            return $"Tensor {tensor.Name} type " + string.Join(",", Types.Select(x => x.ToString()));
        }
        else
        {
            return $"Tensor {tensor.Name}";
        }
    }
}
