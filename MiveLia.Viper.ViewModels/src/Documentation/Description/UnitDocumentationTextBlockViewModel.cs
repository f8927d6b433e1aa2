/*
 * A plain text run in a description, with its text and its bold, italic and underline flags all
 * fixed at construction; nothing here changes later.
 */
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Documentation.Description;

public class UnitDocumentationTextBlockViewModel : UnitDocumentationHyperTextViewModel
{
	public UnitDocumentationTextBlockViewModel(HyperText hyperText, string text, bool bold, bool italic, bool underline) : base(hyperText)
	{
		Text = text;
		Bold = bold;
		Italic = italic;
		Underline = underline;
	}

	public string Text { get; }
	public bool Bold { get; }
	public bool Italic { get; }
	public bool Underline { get; }
}
