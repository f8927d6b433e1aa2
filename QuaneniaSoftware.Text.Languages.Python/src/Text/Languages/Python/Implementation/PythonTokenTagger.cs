using System;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Tagging;
using QuaneniaSoftware.Text.Tagging.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {

	/// <summary>
	/// Provides tagging for tokens using a <see cref="IPythonClassificationTypeProvider"/>.
	/// </summary>
	public class PythonTokenTagger : TokenTagger {
		
		// Private
		private IPythonClassificationTypeProvider classificationTypeProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonTokenTagger"/> class.
		/// </summary>
		/// <param name="document">The <see cref="ICodeDocument"/> that owns the tagger.</param>
		/// <param name="classificationTypeProvider">The <see cref="IPythonClassificationTypeProvider"/> that provides classification types.</param>
		public PythonTokenTagger(ICodeDocument document, IPythonClassificationTypeProvider classificationTypeProvider) : base(document) {
			// A missing provider fails here at construction instead of on the first
			// classification.
			if (classificationTypeProvider == null)
				throw new ArgumentNullException("classificationTypeProvider");
			this.classificationTypeProvider = classificationTypeProvider;
		}

		/// <summary>
		/// Returns the <see cref="IClassificationType"/> to use for the specified token.
		/// </summary>
		/// <param name="token">The <see cref="IToken"/> to classify.</param>
		/// <returns>The <see cref="IClassificationType"/> to use for the specified token.</returns>
		public override IClassificationType ClassifyToken(IToken token) {
			if (token != null) {
				int tokenId = token.Id;
				// The first matching category wins, so an ID reported by several checks gets the
				// earliest one in this order. Reordering these checks changes the colours.
				if (PythonTokenId.IsKeywordClassificationType(tokenId))
					return this.classificationTypeProvider.Keyword;
				else if (PythonTokenId.IsIdentifierClassificationType(tokenId))
					return this.classificationTypeProvider.Identifier;
				else if (PythonTokenId.IsCommentClassificationType(tokenId))
					return this.classificationTypeProvider.Comment;
				else if (PythonTokenId.IsStringClassificationType(tokenId))
					return this.classificationTypeProvider.String;
				else if (PythonTokenId.IsNumberClassificationType(tokenId))
					return this.classificationTypeProvider.Number;
				else if (PythonTokenId.IsOperatorClassificationType(tokenId))
					return this.classificationTypeProvider.Operator;
				else if (PythonTokenId.IsPunctuationClassificationType(tokenId))
					return this.classificationTypeProvider.Punctuation;
				else if (PythonTokenId.IsPythonSystemIdentifierClassificationType(tokenId))
					return this.classificationTypeProvider.PythonSystemIdentifier;
			}
			// A null token, or an ID in none of the categories, falls back to the base tagger's
			// classification.
			return base.ClassifyToken(token);
		}
	}
}
