/*
 * An image in a unit description: width and height are fixed at construction and either may be
 * null, while ImageUri follows the observable and returns its latest value.
 */
using System;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Documentation.Description;

public class UnitDocumentationImageViewModel : UnitDocumentationHyperTextViewModel
{
	private readonly IReactiveOneWayBinding<string> _imageUri;

	public UnitDocumentationImageViewModel(HyperText hyperText, IObservable<string> imageUri, int? width, int? height) : base(hyperText)
	{
		Width = width;
		Height = height;
		_imageUri = CreateOneWayBinding(imageUri, nameof(ImageUri));
	}

	public int? Width { get; }
	public int? Height { get; }
	public string ImageUri => _imageUri.Value;
}
