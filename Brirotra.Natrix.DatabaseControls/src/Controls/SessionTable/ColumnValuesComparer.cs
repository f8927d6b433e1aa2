/*
 * Orders filter-list values so the string "None" sorts after everything else and two "None" values
 * are equal. Values of the same IComparable type use their own CompareTo, and any other pair (a
 * null x, a null y, or values of different types) counts as equal.
 */
using System;
using System.Collections.Generic;

namespace Brirotra.Natrix.DatabaseControls.Controls.SessionTable;

public class ColumnValuesComparer : IComparer<object> 
{
    public int Compare(object x, object y)
    {
        int result;
        switch (x)
        {
            case "None" when y is "None":
                return 0;
            case "None":
                result = 1;
                break;
            // A null x returns 0 before y is examined, even when y is "None".
            case null:
                return 0;
            default:
                result = 2;
                break;
        }

        switch (y)
        {
            case "None":
                return -1;
        }

        if (result == 1)
        {
            return 1;
        }

        if (y != null)
        {
            if (x is IComparable comparerX && y is IComparable comparerY && x.GetType() == y.GetType())
            {
                return comparerX.CompareTo(comparerY);
            }
        }

        return 0;
    }
}
