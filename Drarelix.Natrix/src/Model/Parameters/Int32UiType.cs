/*
 * A single UI kind for an Int32 parameter: a text box.
 */
namespace Drarelix.Natrix.Model.Parameters;

public enum Int32UiType
{
    TextBox
}
