/*
 * Exposes one node as a dialog list item: a fixed NodeId plus a display name, an optional user
 * name and an availability flag, each read from the latest value of an observable passed to the
 * constructor.
 */
using System;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Dialogs;

public class CodeGenerationDialogNodeItemViewModel : ReactiveViewModel
{
	private readonly IReactiveOneWayBinding<string> _displayNameBinding;
	private readonly IReactiveOneWayBinding<string?> _userNameBinding;
	private readonly IReactiveOneWayBinding<bool> _availableBinding;

	public NodeId Id { get; }
	public string DisplayName => _displayNameBinding.Value;
	public string? UserName => _userNameBinding.Value;
	public bool Available => _availableBinding.Value;

	public CodeGenerationDialogNodeItemViewModel(NodeId id, IObservable<string> displayName, IObservable<string?> userName, IObservable<bool> available) : base(scheduler: default)
	{
		Id = id;
		// The three bindings are created once here and never replaced, so the getters below only
		// read their current values.
		_displayNameBinding = CreateOneWayBinding(displayName, nameof(DisplayName));
		_userNameBinding = CreateOneWayBinding(userName, nameof(UserName));
		_availableBinding = CreateOneWayBinding(available, nameof(Available));
	}
}
