/*
 * Pairs a display name with an optional icon and an optional syntax definition.
 */
using QuaneniaSoftware.Text;
using System.Windows.Media;

namespace MiveLia.Modules.SyntaxEditor.Api;

public class Language(string name, ImageSource? icon, ISyntaxLanguage? syntax)
{
    public string Name { get; } = name;
    public ImageSource? Icon { get; } = icon;
    public ISyntaxLanguage? Syntax { get; } = syntax;

}
