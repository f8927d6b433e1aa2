namespace Drarelix.Viper.Parser;

/// <summary>
/// Receiver of the Math.* functions of the expression language.
/// </summary>
public sealed class MathLib
{
    public static int Factorial(int a)
    {
        if (a < 0)
        {
            throw new ArgumentException("Factorial is only defined for positive numbers");
        }
        int product = 1;
        for (int i = a; i > 0; i--)
        {
            product = checked(product * i);
        }
        return product;
    }
}
