/*
 * Declares a binding that also exposes its current validation error messages.
 */
using System.Collections.Generic;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal interface IValidatedReactiveBinding : IReactiveBinding
{
    IReadOnlyCollection<string> Errors { get; }
}
