// Stand-in for QuaneniaSoftware.Text.Implementation.SyntaxLanguage (the suite's text framework).
namespace QuaneniaSoftware.Text.Implementation
{
    public class SyntaxLanguage : ISyntaxLanguage
    {
        public SyntaxLanguage(string key)
        {
            Key = key;
        }

        /// <summary>
        /// The language of plain text.
        /// </summary>
        public static ISyntaxLanguage PlainText { get; } = new SyntaxLanguage("PlainText");

        public string Key { get; }
    }
}
