namespace Drarelix.Natrix.Model;

/// <summary>
/// Represent a block of rich text.
/// </summary>
public class FormattedTextBlock : IFormattedText
{
    public string Text { get; }

    public bool Bold { get; }

    public bool Italic { get; }

    public bool Underline { get; }

    /// <summary>
    /// Consturct a text block
    /// </summary>
    /// <param name="text"></param>
    /// <param name="bold"></param>
    /// <param name="italic"></param>
    /// <param name="underline"></param>
    public FormattedTextBlock(string text, bool bold = false, bool italic = false, bool underline = false)
    {
        Text = text;
        Bold = bold;
        Italic = italic;
        Underline = underline;
    }
}
