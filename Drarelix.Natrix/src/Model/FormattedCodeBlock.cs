namespace Drarelix.Natrix.Model;

/// <summary>
/// A code block
/// </summary>
public class FormattedCodeBlock : IFormattedText
{
    /// <summary>
    /// Language of the code
    /// </summary>
    public string Language { get; }

    /// <summary>
    /// Code
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Construct code block
    /// </summary>
    /// <param name="text"></param>
    /// <param name="language"></param>
    public FormattedCodeBlock(string text, string language)
    {
        this.Language = language;
        this.Text = text;
    }
}
