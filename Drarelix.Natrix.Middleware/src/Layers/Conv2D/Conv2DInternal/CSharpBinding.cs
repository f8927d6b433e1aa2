/*
 * Exposes the two-dimensional convolution core as an extension on a function scope, passing each
 * argument by name to the "Core.Layers.Convolution2D.Conv2DInternal" unit.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using System.Numerics;

namespace Drarelix.Natrix.Middleware.Layers.Conv2D.Conv2DInternal
{
    public static class CSharpBinding
    {

        /// <summary>
        /// Output is optional, and the Conv2D factory passes it only when neither bias nor
        /// activation follows the convolution.
        /// </summary>
        public static IArrayBuffer Conv2DInternal(this IFunctionScope scope, IArrayBuffer input, int filters, Shape kernelSize, Shape strides, Shape dilationRate, string padding, IArrayBuffer weightBuffer, IArrayBuffer output = null)
        {
            return scope.CallFunctionUnit(false, "Core.Layers.Convolution2D.Conv2DInternal", ("input", input), ("filters", filters), ("kernel_size", kernelSize), ("strides", strides), ("dilation_rate", dilationRate), ("padding", padding), ("weight", weightBuffer), ("output", output));
        }
    }
}
