/*
 * Builds a two-dimensional convolution layer. The kernel is reordered into a read-only buffer,
 * padding is limited to "same" or "valid", and the core convolution is chained with an optional
 * bias and activation. Whichever step comes last writes straight into the output buffer, so no
 * extra copy step is added.
 */
using System;

using Drarelix.Natrix.Middleware.Layers.Activation;
using Drarelix.Natrix.Middleware.Layers.Conv2D.Conv2DInternal;
using Drarelix.Natrix.Middleware.Math;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Middleware.Layers.Conv2D {
	public static class Factory {
		public static void Build(IFunctionScope scope, IArrayBuffer input, System.Array weight, System.Array bias, string activation, string padding, int filters, Shape kernelSize, Shape strides, Shape dilationRate, IArrayBuffer output) {
			// Reverses the order of the last three kernel axes and keeps the first.
			var weightBuffer = ArrayExtensions.Transpose(weight, 0, 3, 2, 1).ToReadonlyBuffer(scope.IdFactory.NextId());

			if (padding != "same" && padding != "valid") {
				throw new System.ArgumentException("Unsupported padding '" + padding + "'. Only padding 'same' and 'valid' is supported.");
			}

			// An empty, whitespace, "none" or "linear" activation counts as identity and is not
			// added to the graph.
			var with_activation = !string.IsNullOrWhiteSpace(activation) && activation != "none" && activation != "linear";

			// There are four cases, bias or not and activation or not, and only the final step of
			// each receives output.
			if (bias == null) {
				if (with_activation)
					scope.Activation(activation, scope.Conv2DInternal(input, filters, kernelSize, strides, dilationRate, padding, weightBuffer), output);
				else
					scope.Conv2DInternal(input, filters, kernelSize, strides, dilationRate, padding, weightBuffer, output);
			}
			else {
				var expCore = scope.Conv2DInternal(input, filters, kernelSize, strides, dilationRate, padding, weightBuffer);
				var biasBuffer = bias.ToReadonlyBuffer(scope.IdFactory.NextId());
				if (with_activation)
					scope.Activation(activation, scope.Add(expCore, biasBuffer), output);
				else
					scope.Add(expCore, biasBuffer, output);
			}
		}
	}
}
