/*
 * Gathers the code resources needed by a set of functions, or by a set of resources, into one list
 * where each resource appears once and after everything it depends on. For functions, it takes
 * each function's own dependencies and then, for every call linked to an implementation, that
 * implementation's code. The overload with a null link table only walks resources, so it never
 * reads _linked.
 */
using System.Collections.Generic;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager.CodeResources;

namespace Drarelix.Natrix.CompilerService
{
	public class DependencyResolver : StatementTraverser
	{
		private readonly List<ICodeResource> _result;
		private readonly ILinkedExternalCalls _linked;

		private DependencyResolver(ILinkedExternalCalls linked)
		{
			_linked = linked;
			_result = new List<ICodeResource>();
		}

		public static List<ICodeResource> Resolve(ILinkedExternalCalls linked, IEnumerable<DynamicFunction> functions)
		{
			var resolver = new DependencyResolver(linked);
			foreach (var function in functions)
			{
				resolver.TraverseFunction(function);
			}

			return resolver._result;
		}

		public static List<ICodeResource> Resolve(IEnumerable<ICodeResource> obj)
		{
			var resolver = new DependencyResolver(null);
			foreach (var ob in obj)
			{
				resolver.Traverse(ob);
			}

			return resolver._result;
		}

		protected override void TraverseFunction(DynamicFunction function)
		{
			foreach (var dependency in function.Dependencies)
			{
				Traverse(dependency);
			}

			base.TraverseFunction(function);
		}

		protected override void TraverseStatement(FunctionCall call)
		{
			base.TraverseStatement(call);
			// Calls with no linked implementation add nothing.
			if (_linked.TryGetValue(call, out var impl))
			{
				Traverse(impl.Code);
			}
		}

		/// <summary>
		/// Depth-first post-order: if A needs B and B needs C, the list gets C, B, A; the Contains
		/// check drops repeats reached by another path.
		/// </summary>
		private void Traverse(ICodeResource resource)
		{
			foreach (var dependency in resource.Dependencies)
			{
				Traverse(dependency);
			}

			if (!_result.Contains(resource))
			{
				_result.Add(resource);
			}
		}
	}
}
