/*
 * Immutable description of one detected object ready for drawing: class name, score, centre point,
 * size and colour, all set once by the constructor. LiveVideoVisualViewModel builds these from
 * bounding box labels, passing each label's X and Y as the centre.
 */
using System.Windows.Media;

namespace MiveLia.Modules.LiveVideoTrack.ViewModels;

internal class DrawableBoundingBox
{
    public DrawableBoundingBox(Color color, string className, double score, double centerX, double centerY, double width, double height)
    {
        ClassName = className;
        Score = score;
        CenterX = centerX;
        CenterY = centerY;
        Width = width;
        Height = height;
        Color = color;
    }

    public string ClassName { get; }
    public double Score { get; }
    public double CenterX { get; }
    public double CenterY { get; }
    public double Width { get; }
    public double Height { get; }
    public Color Color { get; }
}
