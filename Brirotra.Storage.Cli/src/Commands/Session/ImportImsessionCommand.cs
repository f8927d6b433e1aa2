/*
 * Defines immutable records describing ImSession tracks. Each track carries identity, optional
 * payload, timing and value-range fields, and an optional shape built from named axes with sizes
 * and labels.
 */
using System.Collections.Generic;

namespace Brirotra.Storage.Cli.Commands.Session
{
    /// <summary>
    /// Track definition for ImSession sessions.
    /// </summary>
    internal record ImsessionTrack
    {
        /// <summary>
        /// Name and Id are required, so every object initializer must set both. All other track
        /// properties are nullable and stay null when not set.
        /// </summary>
        public required string Name { get; init; }
        public required string Id { get; init; }
        public string? PayloadType { get; init; }
        public string? PayloadFile { get; init; }
        public string? PayloadHash { get; init; }
        public string? TimeCodedType { get; init; }
        public double? Offset { get; init; }
        public double? Frequency { get; init; }
        public double? Begin { get; init; }
        public double? Length { get; init; }
        public int? Count { get; init; }
        public string? ValueType { get; init; }
        public double? ValueTypeMin { get; init; }
        public double? ValueTypeMax { get; init; }
        public ImsessionShape? Shape { get; init; }
    }

    /// <summary>
    /// Shape definition for ImSession tracks.
    /// </summary>
    internal record ImsessionShape
    {
        /// <summary>
        /// Axes must be supplied, but the list may be empty.
        /// </summary>
        public required List<ImsessionAxis> Axes { get; init; }
    }

    /// <summary>
    /// Axis definition within a shape.
    /// </summary>
    internal record ImsessionAxis
    {
        public required string Name { get; init; }
        public required int Size { get; init; }
        /// <summary>
        /// Labels maps integer keys to strings. Because it is required, it must be supplied, though
        /// it may be empty.
        /// </summary>
        public required Dictionary<int, string> Labels { get; init; }
    }
}
