/*
 * Immutable record for one hardware board: its identity and descriptive text, the firmware and
 * protocol versions it reports, an optional watchdog timeout, and the devices it carries, keyed by
 * DeviceId.
 */
using GalnoZo.Embryo.Entities;

namespace Drarelix.Viper.Model.HardwareDevices.Boards;

/// <summary>
/// Record equality compares every property with its default comparer, so two boards are equal only
/// if their Devices collections are equal under EntityCollection's own Equals.
/// </summary>
public sealed record class Board( BoardId          Id                     ,
                                  string           Name                   ,
                                  string           ConnectionDescription  ,
                                  Version          FirmwareVersion        ,
                                  Version          ProtocolVersion        ,
                                  TimeSpan?        WatchdogTimeout        ,
                                  EntityCollection<DeviceId, Device>
                                                   Devices                );
