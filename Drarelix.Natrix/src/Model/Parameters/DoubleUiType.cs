/*
 * Two UI kinds for a double parameter: a text box or a slider.
 */
namespace Drarelix.Natrix.Model.Parameters;

public enum DoubleUiType
{
    TextBox,
    Slider
}
