/*
 * Declares the abstract shape shared by resolver results: a kind, a name, a type, whether that
 * type is an instance, and a way to clone under a new name.
 */
using System;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

namespace QuaneniaSoftware.Internal
{
	internal abstract class ResolverResultBase : IResolverResult
	{
		public abstract IResolverResult Clone(string newName);

		public abstract ResolverResultKind Kind { get; }

		public abstract string Name { get; }

		public abstract ITypeDefinition Type { get; }

		public abstract bool TypeIsInstance { get; }
	}
}
