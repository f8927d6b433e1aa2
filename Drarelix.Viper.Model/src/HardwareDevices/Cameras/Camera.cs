/*
 * Holds a camera's identifier, name, source kind and an immutable list of its width-height
 * settings.
 */
using System.Collections.Immutable;

namespace Drarelix.Viper.Model.HardwareDevices.Cameras;

public sealed record Camera(CameraId Id, string Name, string SourceKind, ImmutableList<CameraSettings> AvailableSettings);
