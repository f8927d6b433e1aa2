using Drarelix.Viper.Object.Expressions;
using System;

namespace Drarelix.Viper.Object;

/// <summary>
/// Converts between doubles and fixed-point formats. The shift multiplies the representable range
/// by 2^shift. Example: Q15 with shift 1 covers [-2, 2).
/// </summary>
public static class QConvert
{
	public static int ConvertToQ31(double value, int shift)
	{
		const double q31Max = 2147483648.0; // 2^31
		static int ClipQ63ToQ31(long x)
		{
			// if everything outside of Q31 bits are zero, just cast
			if (x >> 32 == x >> 31)
			{
				return (int)x;
			}
			// Just replace higher bits with 32 all 1s if the top _not_ negative(so sign doesn't change)
			// and all 0s if the top is negative, but within the Int32.MinValue bounds
			return int.MaxValue ^ ((int)(x >> 63)); // 2^31 - 1 ^ 0 or 2^31 - 1 ^ !0
		}
		// Example: value 0.25 with shift 1 gives 0.125 * 2^31 = 268435456. The fraction is
		// truncated toward zero by the cast to long.
		return ClipQ63ToQ31((long)(value / (1 << shift) * q31Max));
	}

	public static double ConvertFromQ31(int value, int shift) => value / 2147483648.0 * (1 << shift);

	public static short ConvertToQ15(double value, int shift)
	{
		const double q15Max = 32768.0; // 2^15
		// Saturates instead of wrapping. Example: 0.5 with shift 0 gives 16384, and 1.0 clamps to
		// 32767.
		return (short)Math.Clamp(value / (1 << shift) * q15Max, short.MinValue, short.MaxValue);
	}

	public static double ConvertFromQ15(short value, int shift) => value / 32768.0 * (1 << shift);

	public static sbyte ConvertToQ7(double value, int shift)
	{
		const double q7Max = 128.0; // 2^7
		// Saturates to [-128, 127]. Example: 0.5 with shift 0 gives 64.
		return (sbyte)Math.Clamp(value / (1 << shift) * q7Max, sbyte.MinValue, sbyte.MaxValue);
	}

	public static double ConvertFromQ7(sbyte value, int shift) => value / 128.0 * (1 << shift);
}
