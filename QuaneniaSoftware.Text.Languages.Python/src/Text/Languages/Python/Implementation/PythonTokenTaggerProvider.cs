using System;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Tagging;
using QuaneniaSoftware.Text.Tagging.Implementation;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
	
	/// <summary>
	/// Represents a provider that provides access to Python-specific <c>Tagger</c> instances.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "14.1.602.0")]
	public class PythonTokenTaggerProvider : TaggerProviderBase<PythonTokenTagger>, ICodeDocumentTaggerProvider {
		
		// Private
		private IPythonClassificationTypeProvider classificationTypeProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonTokenTaggerProvider"/> class.
		/// </summary>
		/// <param name="classificationTypeProvider">The <see cref="IPythonClassificationTypeProvider"/> that provides classification types.</param>
		public PythonTokenTaggerProvider(IPythonClassificationTypeProvider classificationTypeProvider) : base() {
			if (classificationTypeProvider == null)
				throw new ArgumentNullException("classificationTypeProvider");
			this.classificationTypeProvider = classificationTypeProvider;
		}

		/// <summary>
		/// Gets the <see cref="ITagger{T}"/> for the specified document.
		/// </summary>
		/// <typeparam name="T">The type of <see cref="ITag"/> for the tagger.</typeparam>
		/// <param name="document">The <see cref="ICodeDocument"/> for which to retrieve an <see cref="ITagger{T}"/>.</param>
		/// <returns>An <see cref="ITagger{T}"/> instance for the specified document.</returns>
		public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag {
			if (typeof(ITagger<T>).IsAssignableFrom(typeof(PythonTokenTagger))) {
				TaggerFactory taggerFactory = new TaggerFactory(this, document);
				return document.Properties.GetOrCreateSingleton<PythonTokenTagger>(typeof(ITagger<ITokenTag>), taggerFactory.CreateTagger) as ITagger<T>;
			}
			return null;
		}

		/// <summary>
		/// Generic factory for creating a <see cref="PythonTokenTagger"/>.
		/// </summary>
		public class TaggerFactory {
			private ICodeDocument document;
			private PythonTokenTaggerProvider taggerProvider;

			/// <summary>
			/// Initializes a new instance of the <see cref="TaggerFactory"/> class.
			/// </summary>
			/// <param name="provider">The <see cref="PythonTokenTaggerProvider"/> instance that owns this factory.</param>
			/// <param name="document">The <see cref="ICodeDocument"/> to attach the tagger to.</param>
			internal TaggerFactory(PythonTokenTaggerProvider provider, ICodeDocument document) : base() {
				this.taggerProvider = provider;
				this.document = document;
			}

			/// <summary>
			/// Creates a new <see cref="PythonTokenTagger"/>.
			/// </summary>
			/// <returns>A new <see cref="PythonTokenTagger"/>.</returns>
			public PythonTokenTagger CreateTagger() {
				return new PythonTokenTagger(document, taggerProvider.classificationTypeProvider);
			}
		}
	}
}
