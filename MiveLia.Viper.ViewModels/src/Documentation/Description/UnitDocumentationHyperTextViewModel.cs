/*
 * Base view model for description elements; it only keeps the HyperText node it was created from.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Documentation.Description;

public class UnitDocumentationHyperTextViewModel : ReactiveViewModel
{
	public HyperText HyperText { get; }
	
	public UnitDocumentationHyperTextViewModel(HyperText hyperText) : base(scheduler: default)
	{
		HyperText = hyperText;
	}
}
