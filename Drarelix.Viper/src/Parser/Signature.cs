/*
 * Names a function together with its parameter types, rates how well a runtime argument list fits
 * it, and compares signatures by value. Score returns null for a misfit and otherwise a cost that
 * is lower for closer matches. That cost is summed from the per-argument costs of
 * IsAssignableFromScore.
 */
using System;
using System.Linq;

namespace Drarelix.Viper.Parser;

public class Signature : IEquatable<Signature>
{
	public string FunctionName { get; }
	public Type[] Parameters { get; }

	public Signature(string function, params Type[] parameters)
	{
		FunctionName = function;
		Parameters = parameters;
	}

	/// <summary>
	/// Argument and parameter counts must be equal, and one rejected argument rejects the whole
	/// list; e.g. parameters double, object with arguments 1 and "x" score 1 + 2 = 3.
	/// </summary>
	public int? Score(object[] arguments)
	{
		if (arguments.Length != Parameters.Length)
		{
			return default;
		}

		int score = 0;
		for (var i = 0; i < arguments.Length; i++)
		{
			// A null argument has no runtime type, so its type here is null and only a
			// non-value-type parameter accepts it.
			Type argumentType = arguments[ i ]?.GetType();
			int? argumentScore = IsAssignableFromScore(Parameters[ i ], argumentType);
			if (argumentScore == null)
			{
				return null;
			}

			score += argumentScore.Value;
		}

		return score;
	}

	/// <summary>
	/// Costs: 0 for the exact type or any interface the argument's type implements, 1 for float or
	/// int passed as double, 2 for any other assignable type such as a base class, 3 for null
	/// passed to a non-value type; anything else is rejected with null.
	/// </summary>
	private static int? IsAssignableFromScore(Type parameterType, Type argumentType)
	{
		if (parameterType == argumentType)
		{
			return 0;
		}

		// interface?
		if (argumentType != null && argumentType.GetInterfaces().Contains(parameterType))
		{
			return 0;
		}

		// special case double <-> float type is unlikely to be found
		if (typeof(double) == parameterType && typeof(float) == argumentType)
		{
			return 1;
		}

		// special case widening int->double
		if (typeof(double) == parameterType && typeof(int) == argumentType)
		{
			return 1;
		}

		if (argumentType != null && parameterType.IsAssignableFrom(argumentType))
		{
			return 2;
		}

		if (argumentType == null && !parameterType.IsValueType)
		{
			return 3;
		}

		return null;
	}

	/// <summary>
	/// Equal when the names match and the parameter types are the same in the same order.
	/// </summary>
	public bool Equals(Signature other)
	{
		if (other == null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}
		
		return FunctionName == other.FunctionName && Parameters.SequenceEqual(other.Parameters);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// Requires the exact same runtime type, so an instance of a derived class never equals a
		// plain Signature.
		if (obj.GetType() != GetType())
		{
			return false;
		}

		return Equals((Signature)obj);
	}

	/// <summary>
	/// Parameter hashes are folded with XOR, which ignores order: the same types in a different
	/// order may collide, while equal signatures always hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			return (FunctionName.GetHashCode() * 397) ^ (Parameters.Aggregate(11, (i, type) => i ^ type.GetHashCode()));
		}
	}
	
	/// <summary>
	/// Uses short type names, e.g. f(Double,Object).
	/// </summary>
	public override string ToString()
	{
		return $"{FunctionName}({string.Join(",", Parameters.Select(x => x.Name))})";
	}
}
