/*
 * Immutable snapshot of one device's runtime status, linked to its Device only through DeviceId,
 * with a status message and the device's streams.
 */
using System.Collections.Immutable;

namespace Drarelix.Viper.Model.HardwareDevices.Boards;

/// <summary>
/// Streams is compared with the list's default Equals, not element by element.
/// </summary>
public sealed record class DeviceState( DeviceId                       DeviceId      ,
                                        DeviceStatus                   Status        ,
                                        string                         StatusMessage ,
                                        IImmutableList<DeviceStream>   Streams       );
