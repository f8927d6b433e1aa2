/*
 * Holds a node's user name, enabled flag, owning unit id and position.
 */
namespace Drarelix.Viper.Model;

public record NodeInfo(string UserName, bool IsEnabled, UnitId OwnerUnitId, Point Position);
