/*
 * Requires that all named tensors share one quantization. Each name is evaluated to an array
 * buffer, any unquantized buffer fails the check, and every scale and offset must match the first
 * tensor's values within 1e-7.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

public class QSameScaleAndOffset : ImplementationConstraint
{
    public override bool IsQuantizationConstraint => true;
    public List<string> Tensors { get; }

    public QSameScaleAndOffset(IEnumerable<string> tensors)
    {
        // Blank names are dropped, so empty entries in the source list are ignored.
        Tensors = tensors.Where(x => string.IsNullOrWhiteSpace(x) == false).ToList();
    }

    public override ConstraintResult Validate(IExpressionParser parser)
    {
        var tensors = Tensors.Select(x => (IArrayBuffer)parser.Evaluate(x, true)).ToList();

        if (tensors.Any(x => x.Quantized == null))
        {
            return ConstraintResult.Failed;
        }

        // The first tensor is the reference; with a single tensor the loop is skipped and the
        // check passes.
        var source = tensors.First();
        foreach (var quantized in tensors.Skip(1))
        {
            if (Math.Abs(source.Quantized!.Scale - quantized.Quantized!.Scale) > 0.0000001)
            {
                return ConstraintResult.Failed;
            }

            if (Math.Abs(source.Quantized!.Offset - quantized.Quantized!.Offset) > 0.0000001)
            {
                return ConstraintResult.Failed;
            }
        }

        return ConstraintResult.Accepted;
    }

    public override string ToString(IExpressionParser parser)
    {
        var value = Tensors.Select(x => ResolveTensor(parser, x).Name);
        return "Same scale And offset (" + String.Join(", ", value) + ")";
    }
}
