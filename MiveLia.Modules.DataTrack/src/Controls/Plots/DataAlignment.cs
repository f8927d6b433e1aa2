/*
 * Two enums of heat map options: whether a heat map is drawn as a bitmap or as rectangles, and
 * whether its coordinates mark cell centers or cell edges.
 */
using Brirotra;
using MiveLia.Modules.Timeline.Api;

namespace MiveLia.Modules.DataTrack.Controls.Plots
{
    internal enum HeatMapRenderMethod
    {
        Bitmap,
        Rectangles
    }

    internal enum HeatMapCoordinateDefinition
    {
        Center,
        Edge
    }
}
