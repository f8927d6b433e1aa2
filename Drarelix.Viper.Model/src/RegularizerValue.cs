namespace Drarelix.Viper.Model;

/// <summary>
/// Weights of the L1 and L2 regularization of a loss function, compared by value.
/// </summary>
public sealed record Regularizer(double L1, double L2);
