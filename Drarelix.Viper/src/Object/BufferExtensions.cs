/*
 * Wraps an existing .NET array as a read-only tensor, taking its shape and value type from the
 * array itself when the caller passes none.
 */
using Brirotra;
using System;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Object;

public static class BufferExtensions
{
	public static ITensor ToReadonlyBuffer(this Array array, Shape shape = null, ImValueType? type = default, string label = null)
	{
		Shape s = shape ?? new Shape(array);
		return(new Tensor(s, type ?? array.GetValueType(), MemorySegment.ReadOnly, array, label));
	}
}
