/*
 * Picks one equality comparer per type argument, once, in the static constructor. Value types
 * compare with Equals. Reference types match first by reference, then with Equals. Null equals
 * only null. Both variants hash with RuntimeHelpers.GetHashCode.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal class StateComparer<T>
{
    public static readonly IEqualityComparer<T> Instance;

    static StateComparer()
    {
        if (typeof(T).IsValueType)
        {
            Instance = new Value();
        }
        else
        {
            Instance = new Reference();
        }
    }

    private class Value : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            // For non-nullable value types both null checks are false, so this reduces to
            // x.Equals(y). For a Nullable type, two nulls are equal.
            return x == null && y == null || x != null && y != null && x.Equals(y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }

    private class Reference : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Equals(y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
