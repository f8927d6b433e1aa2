// Stand-in for QuaneniaSoftware.Text.ISyntaxLanguage (the suite's text framework).
namespace QuaneniaSoftware.Text
{
    /// <summary>
    /// A language that a text document is edited in.
    /// </summary>
    public interface ISyntaxLanguage
    {
        string Key { get; }
    }
}
