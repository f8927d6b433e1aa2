/*
 * Gives the two ways filter conditions combine: And, Or.
 */
using System.Linq.Expressions;

namespace Brirotra.Natrix.DatabaseControls.Utils
{
    public enum MultipleFilterCondition
    {
        And,
        Or
    }

    
}
