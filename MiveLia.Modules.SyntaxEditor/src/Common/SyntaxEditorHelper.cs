using System.IO;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using QuaneniaSoftware.Windows.Themes;

namespace MiveLia.Modules.SyntaxEditor.Common
{
	/// <summary>
	/// Loads the language definitions shipped with the module and follows the shell theme with the
	/// editor's highlighting styles and images.
	/// </summary>
	internal static class SyntaxEditorHelper
	{
		/// <summary>
		/// Prefix of the embedded language definitions (Resources/Languages/*.langdef).
		/// </summary>
		private const string LanguageResourcePrefix = "MiveLia.Modules.SyntaxEditor.Resources.Languages.";

		/// <summary>
		/// Loads the language definition embedded under the given file name, e.g. "C.langdef".
		/// A missing resource throws FileNotFoundException.
		/// </summary>
		public static ISyntaxLanguage LoadLanguageDefinitionFromResourceStream(string fileName)
		{
			using (Stream stream = typeof(SyntaxEditorHelper).Assembly.GetManifestResourceStream(LanguageResourcePrefix + fileName))
			{
				if (stream == null)
					throw new FileNotFoundException("Language definition not found.", fileName);
				return new SyntaxLanguageDefinitionSerializer().LoadFromStream(stream);
			}
		}

		/// <summary>
		/// A dark shell theme switches the editor to its dark highlighting styles.
		/// </summary>
		public static void UpdateHighlightingStyleRegistryForThemeChange()
		{
			AmbientHighlightingStyleRegistry.Instance.IsDarkTheme = ThemeManager.IsDarkTheme(ThemeManager.CurrentTheme);
		}

		/// <summary>
		/// A dark shell theme switches IntelliPrompt to its dark image set.
		/// </summary>
		public static void UpdateImageSetForThemeChange()
		{
			CommonImageSourceProvider.DefaultImageSet = ThemeManager.IsDarkTheme(ThemeManager.CurrentTheme) ? CommonImageSet.MetroDark : CommonImageSet.MetroLight;
		}
	}
}
