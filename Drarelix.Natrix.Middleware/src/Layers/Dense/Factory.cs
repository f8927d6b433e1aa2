/*
 * Builds a fully connected layer over a one-dimensional input as a product with the transposed
 * kernel, an optional bias add and an activation whose result becomes the output.
 */
using System;
using System.Collections.Generic;

using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Middleware.Layers.Activation;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Middleware.Math.DotT;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Middleware.Layers.Dense {
	public static class Factory {
		public static void Build(IFunctionScope scope, IArrayBuffer input, int units, System.Array weight, System.Array bias, string activation, out IArrayBuffer output) {
			// Any input with more than one axis is rejected, with a hint to wrap the layer in
			// TimeDistributed.
			if (input.Shape.Count > 1)
				throw new System.ArgumentException("Unsupported input shape " + input.Shape + ". Only a 1-D input is supported; wrap the Dense in TimeDistributed for more dimensions.");

			// The kernel is transposed and shaped units by input length, so 8 units over 16 inputs
			// give an 8×16 buffer.
			var weightBuffer = ArrayExtensions.Transpose(weight, 0, 1).ToReadonlyBuffer(scope.IdFactory.NextId(), new Shape { units, input.Shape[0] });
			var exp = bias != null ? scope.Add(scope.DotT(weightBuffer, input), bias.ToReadonlyBuffer(scope.IdFactory.NextId(), new Shape(units))) : scope.DotT(weightBuffer, input);

			exp.Shape.Remove(1);

			output = scope.Activation(activation, exp, false);
		}
	}
}
