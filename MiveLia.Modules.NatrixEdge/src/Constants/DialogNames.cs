/*
 * Holds four path-style dialog names as compile-time constants, so every place that names a dialog
 * uses the same string.
 */
namespace MiveLia.Modules.NatrixEdge.Constants
{
	static class DialogNames
	{
		public const string EdgeReportDialog = "/Modules/NatrixEdge/Dialogs/EdgeReportDialog";
		public const string QuantizationOptionsDialog = "/Modules/NatrixEdge/Dialogs/QuantizationOptionsDialog";
		public const string TestOptionsDialog = "/Modules/NatrixEdge/Dialogs/TestOptionsDialog";
		public const string SyntiantEdgeDialog = "/Modules/NatrixEdge/Dialogs/SyntiantEdgeDialog";
	}
}
