namespace Drarelix.Viper.Model;

public readonly record struct ViewTransform(double OffsetX, double OffsetY, double Scale)
{
    public static readonly ViewTransform Identity = new(0, 0, 1);

    public ViewTransform Pan(double deltaX, double deltaY) => this with
    {
        OffsetX = OffsetX + deltaX,
        OffsetY = OffsetY + deltaY,
    };

    public ViewTransform ZoomAroundPoint(double x, double y, double delta)
    {
        double oldScale = Scale;
        // Delta is relative to the current zoom (0.1 at scale 2 gives 2.2), then clamped to 0.2–5.
        double newScale = Math.Clamp(oldScale + delta * Scale, 0.2, 5);
        double factor = newScale / oldScale;
        // The canvas shows graph point x at Scale * (x + OffsetX), so x + OffsetX must shrink by
        // factor for the point under the cursor to stay put.
        double dx = x + OffsetX;
        double dy = y + OffsetY;

        // For example, offset 0, x 10 and scale 1 to 2 give offset -5.
        return this with
        {
            Scale = newScale,
            OffsetX = dx / factor - x,
            OffsetY = dy / factor - y,
        };
    }
}
