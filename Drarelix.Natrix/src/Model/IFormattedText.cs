namespace Drarelix.Natrix.Model;

/// <summary>
/// A part of a rich text description: a text block, code, an image or a container of parts.
/// </summary>
public interface IFormattedText
{
}
