// Stand-in for QuaneniaSoftware.Windows.Controls.DynamicImage.UseMonochrome (themed recolouring of the image).
namespace QuaneniaSoftware.Windows.Controls
{
    public partial class DynamicImage
    {
        /// <summary>
        /// Whether the theme may recolour the image; the stand-in never recolours.
        /// </summary>
        public bool UseMonochrome { get; set; }
    }
}
