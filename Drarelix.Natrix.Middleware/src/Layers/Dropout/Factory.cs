/*
 * Dropout is a pass-through, and the output is the input buffer itself.
 */
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Middleware.Layers.Dropout {
	public static class Factory {
		public static void Build(IArrayBuffer input, out IArrayBuffer output) {
			output = input;
		}
	}
}
