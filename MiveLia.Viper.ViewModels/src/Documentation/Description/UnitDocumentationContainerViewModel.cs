/*
 * A description node that holds other nodes: each child HyperText is turned into a view model
 * once, in the constructor, through the supplied factory, keeping input order; an empty list gives
 * empty Items.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Documentation.Description;

public class UnitDocumentationContainerViewModel : UnitDocumentationHyperTextViewModel
{
	public UnitDocumentationContainerViewModel(HyperText hyperText, IImmutableList<HyperText> items, Func<HyperText, UnitDocumentationHyperTextViewModel> createHyperTextViewModel) : base(hyperText)
	{
		Items = items.Select(createHyperTextViewModel).ToImmutableList();
	}

	public IImmutableList<UnitDocumentationHyperTextViewModel> Items { get; }
}
