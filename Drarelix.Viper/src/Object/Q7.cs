/*
 * Holds the raw 8-bit pattern of a Q7 value; equality compares only those bits.
 */
using System;

namespace Drarelix.Viper.Object;

public readonly struct Q7 : IEquatable<Q7>
{
	public sbyte Bits { get; }

	public bool Equals(Q7 other) => other.Bits == Bits;
}
