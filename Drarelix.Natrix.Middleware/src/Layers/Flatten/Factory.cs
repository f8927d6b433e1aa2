/*
 * Reshapes the input into a one-dimensional view of its total element count, so 4×5 becomes 20.
 */
using System;

using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Middleware.Layers.Flatten {
	public static class Factory {
		public static void Build(IArrayBuffer input, out IArrayBuffer output) {
			output = new ArrayBufferView(input, new Object.Shape(input.Shape.Flat));
		}
	}
}
