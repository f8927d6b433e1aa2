/*
 * Immutable records that describe a package by id, name and description, with, per platform key,
 * lists of libraries, includes, compiler options and linker options.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Drarelix.Viper;

public sealed record CodePackage(
    string Id,
    string Name,
    string Description,
    IReadOnlyDictionary<string, CodePackagePlatform> Platforms);

public sealed record CodePackagePlatform(
    IImmutableList<string> Libraries,
    IImmutableList<string> Includes,
    IImmutableList<string> CompilerOptions,
    IImmutableList<string> LinkerOptions);
