// Stand-in for QuaneniaSoftware.Windows.Themes.AssetResourceKeys (the suite's theme brush keys).
// No theme defines these keys here, so lookups return null.
using System.Windows;

namespace QuaneniaSoftware.Windows.Themes
{
    public static class AssetResourceKeys
    {
        public static readonly ResourceKey SliderThumbHorizontalBackgroundNormalBrushKey = new ComponentResourceKey(typeof(AssetResourceKeys), nameof(SliderThumbHorizontalBackgroundNormalBrushKey));
        public static readonly ResourceKey SliderThumbHorizontalBackgroundHoverBrushKey = new ComponentResourceKey(typeof(AssetResourceKeys), nameof(SliderThumbHorizontalBackgroundHoverBrushKey));
        public static readonly ResourceKey SliderThumbHorizontalBackgroundPressedBrushKey = new ComponentResourceKey(typeof(AssetResourceKeys), nameof(SliderThumbHorizontalBackgroundPressedBrushKey));
    }
}
