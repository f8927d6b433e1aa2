#nullable enable


using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

/// <summary>
/// Requires a list of tensors to share the same quantization scale
/// </summary>
public class QSameScaleConstraint : ImplementationConstraint
{
    public override bool IsQuantizationConstraint => true;

    public List<string> Tensors { get; }

    public QSameScaleConstraint(IEnumerable<string> tensors)
    {
        // Blank or whitespace-only names are dropped here, so a list of only blanks validates as
        // accepted with nothing to compare.
        Tensors = tensors.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        // Scale of all tensors must be reinterpretably equal
        var tensors = Tensors.Select(x => (IArrayBuffer)parser.Evaluate(x, true)).ToList();

        // Every tensor needs quantization parameters before scales can be compared; any
        // unquantized tensor fails the whole constraint.
        if (tensors.Any(x => x.Quantized == null))
        {
            // All tensors must be quantized
            return ConstraintResult.Failed;
        }

        // Each tensor is compared only against the first, so the first scale is the reference and
        // drift is not checked pairwise.
        var first = tensors.First()!;

        // and must all have the same scale
        foreach (var t in tensors.Skip(1))
        {
            // Scales count as equal within an absolute tolerance of 1E-7, so 0.5 and 0.50000005
            // pass while 0.5 and 0.5000002 fail.
            if (Math.Abs(first.Quantized!.Scale - t.Quantized!.Scale) > 1E-7)
            {
                return ConstraintResult.Failed;
            }
        }
        return ConstraintResult.Accepted;
    }

    public override string ToString(IExpressionParser parser)
    {
        // The display names come from the resolved tensors, not the raw expressions stored in
        // Tensors.
        var names = Tensors.Select(x => ResolveTensor(parser, x).Name);
        return "Same scale for (" + string.Join(",", names) + ")";
    }
}
