/*
 * A description block holding source code: the language is fixed when the block is built, while
 * Code follows the given observable and returns its latest value.
 */
using System;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Documentation.Description;

public class UnitDocumentationCodeBlockViewModel : UnitDocumentationHyperTextViewModel
{
	private readonly IReactiveOneWayBinding<string> _codeBinding;

	public UnitDocumentationCodeBlockViewModel(HyperText hyperText, Language language, IObservable<string> code) : base(hyperText)
	{
		Language = language;
		_codeBinding = CreateOneWayBinding(code, nameof(Code));
	}

	public Language Language { get; }
	public string Code => _codeBinding.Value;
}
