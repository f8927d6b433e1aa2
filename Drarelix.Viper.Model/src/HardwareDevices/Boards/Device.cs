/*
 * Immutable description of one device on a board, giving its identity, name, description and type,
 * plus its input parameters keyed by ParameterId.
 */
using GalnoZo.Embryo.Entities;

namespace Drarelix.Viper.Model.HardwareDevices.Boards;

/// <summary>
/// As a positional record, a changed device is produced with a with-expression, and the original is
/// left untouched.
/// </summary>
public sealed record class Device( DeviceId                                Id          ,
                                   string                                  Name        ,
                                   string                                  Description ,
                                   DeviceType                              Type        ,
                                   EntityCollection<ParameterId, InputParameter>
                                                                           Inputs      );
