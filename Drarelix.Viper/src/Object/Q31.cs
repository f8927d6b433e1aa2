/*
 * Holds the raw 32-bit pattern of a Q31 value; equality compares only those bits.
 */
using System;

namespace Drarelix.Viper.Object;

public readonly struct Q31 : IEquatable<Q31>
{
	public int Bits { get; }

	public bool Equals(Q31 other) => other.Bits == Bits;
}
