/*
 * Collects the code fragments needed by the natively linked calls in a set of functions, listing
 * each fragment after everything it depends on. The base traverser visits the statements, and each
 * call with a linked implementation starts a depth-first walk of its code. Unresolved fragments
 * are resolved through the fragment resolver along the way.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.CompilerService;

public class DependencyResolver : StatementTraverser
{
    private readonly List<IFragment> _result;

    private readonly ILinkedExternalCalls _linked;
        
    private readonly IFragmentResolver _fragments;

    private DependencyResolver(IFragmentResolver fragments, ILinkedExternalCalls linked)
    {
        _linked = linked;
        _fragments = fragments;
        _result = new ();
    }
        
    public static IList<IFragment> Resolve(IFragmentResolver fragments, ILinkedExternalCalls linked, IEnumerable<StatementListFunction> functions)
    {
        var alg = new DependencyResolver(fragments, linked);
        foreach (var item in functions)
        {
            alg.TraverseFunction(item);
        }
        return alg._result;
    }

    protected override void TraverseStatement(FunctionCall call)
    {
        base.TraverseStatement(call);

        if (_linked.TryGetValue(call, out var native))
        {
            // Blocks on the asynchronous walk, so the resolver is driven synchronously, one call
            // at a time.
            TraverseAsync(native.Code).Wait();
        }
    }

    private async Task TraverseAsync(IFragment resource)
    {
        if (resource is UnresolvedFragment un)
        {
            resource = await _fragments.ResolveFragmentAsync(un);
        }
            
        foreach (var dependency in resource.Dependencies)
        {
            await TraverseAsync(dependency);  
        }

        // Adding a fragment only after its dependencies gives post-order. A fragment reached again
        // from another call keeps its first, earlier position.
        if (!_result.Contains(resource))
        {
            
            _result.Add(resource);
        }
    }
}
