/*
 * A rich text box that shows Code colored for the Language given by id. A change to either
 * property rebuilds the whole document through one formatter, which is built with the default dark
 * styles.
 */
using ColorCode;
using ColorCode.Styling;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox;

public class HighlightTextBox : RichTextBox
{
    /// <summary>
    /// Created once in the static constructor and shared by every instance.
    /// </summary>
    private static CodeHighlighter _formatter;
    public static readonly DependencyProperty CodeProperty;
    public static readonly DependencyProperty LanguageProperty;

    static HighlightTextBox()
    {
        CodeProperty = DependencyProperty.Register("Code", typeof(string), typeof(HighlightTextBox), new PropertyMetadata(OnSourceChanged));
        LanguageProperty = DependencyProperty.Register("Language", typeof(string), typeof(HighlightTextBox), new PropertyMetadata(OnSourceChanged));
        _formatter = new CodeHighlighter(StyleDictionary.DefaultDark, null);
    }

    public string Code
    {
        get => GetValue(CodeProperty) as string;
        set => SetValue(CodeProperty, value);
    }

    public string Language
    {
        get => GetValue(LanguageProperty) as string;
        set => SetValue(LanguageProperty, value);
    }

    private static void OnSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is HighlightTextBox highlightTextBox)
        {
            var document = new FlowDocument();
            // A fixed page width of 1000 keeps lines from wrapping to the control's current width.
            document.PageWidth = 1000d;
            // The document is replaced only when Code is non-null and Language is non-blank;
            // otherwise the new document is dropped and the previous text stays shown. An empty
            // Code still replaces it, since only null is excluded.
            if (highlightTextBox.Code != null && !string.IsNullOrWhiteSpace(highlightTextBox.Language))
            {
                var lang = Languages.FindById(highlightTextBox.Language);
                var formated = _formatter.Format(highlightTextBox.Code, lang);
                document.Blocks.Add(formated);
                highlightTextBox.Document = document;
            }
        }
    }
}
