using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Model
{
    /// <summary>
    /// Math helper functions.
    /// </summary>
    public sealed class MathLib
    {
        public static int Factorial(int a)
        {
            if (a < 0)
            {
                // Zero is allowed and gives 1.
                throw new ArgumentException("Factorial is only defined for positive numbers");
            }
            int product = 1;
            // The int product overflows from 13! on; checked arithmetic throws instead of wrapping
            // around.
            for (int i = a; i > 0; i--)
            {
                product = checked(product * i);
            }
            return product;
        }
    }
}
