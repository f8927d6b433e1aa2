/*
 * States of a unit file, each a sealed record deriving from the abstract base.
 */
using System;

namespace Drarelix.Viper.Model;

public abstract record UnitFileState
{
    public sealed record Loading(bool Open) : UnitFileState;

    public sealed record Loaded(DateTime LastModified) : UnitFileState;

    /// <summary>
    /// Of these states, only this one carries a Unit alongside its timestamp.
    /// </summary>
    public sealed record LoadedDuplicate(DateTime LastModified, Unit Unit) : UnitFileState;

    public sealed record LoadError(string Message) : UnitFileState;
}
