/*
 * Value records for a slash-joined node path under an origin unit, and a width-height size.
 */
namespace Drarelix.Viper.Model;

public readonly record struct RelativeNodePath(UnitId OriginUnitId, string NodeIdPath) {
	/// <summary>
	/// Returns a copy with "/" and the id appended, so an empty path gives "/id".
	/// </summary>
	public RelativeNodePath AddNodeId(NodeId nodeId) {
		return this with {
			NodeIdPath = $"{NodeIdPath}/{nodeId.Id}",
		};
	}
}

public readonly record struct Size(double Width, double Height) {
}
