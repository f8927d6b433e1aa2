/*
 * Wraps a Guid in its own immutable type with value-based equality.
 */
using System;

namespace Drarelix.Viper.Model;

public readonly record struct ProjectId(Guid Id);
