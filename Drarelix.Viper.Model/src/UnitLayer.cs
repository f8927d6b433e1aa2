using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

/// <summary>
///     This describes a unit layer used within a network.
/// </summary>
/// <param name="Unit">A subclass of the <see cref="Unit" /> base clss.</param>
/// <param name="Arguments">Selected arguments used with unit instance.</param>
public record UnitLayer(Unit Unit, Dictionary<string, object?> Arguments);
