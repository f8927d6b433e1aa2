/*
 * Describes a function name with its parameter types and rates how well a runtime argument list
 * fits it, so that overloads can be compared. A lower score means a closer fit, and null means no
 * fit. Equality and hashing use the name and the parameter types in order, so a signature can
 * serve as a dictionary key.
 */
using System;
using System.Linq;

namespace Drarelix.Natrix.Utils
{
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
        /// Per-argument scores are summed, and a single unfit argument or a count mismatch gives
        /// null. For example, parameters (double, object) with arguments (1, "x") score 1 + 2 = 3.
        /// </summary>
        public int? Score(object[] arguments)
        {
            if (arguments.Length != Parameters.Length)
            {
                return null;
            }

            var score = 0;
            for (var i = 0; i < arguments.Length; i++)
            {
                // A null argument has no runtime type, so it is scored with a null type.
                var type = arguments[i]?.GetType();
                var subScore = IsAssignableFromScore(Parameters[i], type);
                if (subScore == null)
                {
                    return null;
                }
                score += subScore.Value;
            }
            return score;
        }

        private static int? IsAssignableFromScore(Type parameterType, Type argumentType)
        {
            if (parameterType == argumentType)
            {
                return 0;
            }
            // Scores 0 when the argument's type is one of the interfaces that the parameter type
            // implements.
            if (argumentType != null && parameterType.GetInterfaces().Contains(argumentType))
            {
                return 0;
            }
            if (typeof(double) == parameterType && typeof(float) == argumentType)
            {
                return 1;
            }
            if (typeof(double) == parameterType && typeof(int) == argumentType)
            {
                return 1;
            }
            // General assignability, such as a derived class to its base, scores 2. This ranks it
            // behind the numeric widenings above.
            if (argumentType != null && parameterType.IsAssignableFrom(argumentType))
            {
                return 2;
            }
            // A null argument fits any reference-type parameter with score 3. A Nullable<T>
            // parameter is a value type, so null never fits it.
            if (argumentType == null && parameterType.IsValueType == false)
            {
                return 3;
            }
            return null;
        }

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
            // The runtime types must match exactly, so an instance of a derived class never equals
            // a plain Signature.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((Signature)obj);
        }

        public override int GetHashCode()
        {
            // The parameter hashes are combined with XOR, which ignores order. Equals still
            // requires order, so equal signatures always share a hash.
            return FunctionName.GetHashCode() * 397 ^
                Parameters.Aggregate(11, (i, type) => i ^ type.GetHashCode());
        }

        public override string ToString()
        {
            return FunctionName + "(" + string.Join(",", Parameters.Select(x => x.Name)) + ")";
        }
    }
}
