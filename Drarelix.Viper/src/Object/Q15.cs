/*
 * Holds the raw 16-bit pattern of a Q15 value; equality compares only those bits.
 */
using System;

namespace Drarelix.Viper.Object;

public readonly struct Q15 : IEquatable<Q15>
{
	public short Bits { get; }

	public bool Equals(Q15 other) => other.Bits == Bits;
}
