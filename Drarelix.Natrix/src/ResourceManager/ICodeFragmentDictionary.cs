using Drarelix.Natrix.ResourceManager.CodeResources;
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager;

/// <summary>
/// Code fragments looked up by name.
/// </summary>
public interface ICodeFragmentDictionary : IReadOnlyDictionary<string, CodeFragment>
{
    /// <summary>
    /// This function implements the same function as the EXPAND file command.
    /// This function looks up a list of fragments by name, and then inserts their code content in series following the command, removing the command in the process.
    /// </summary>
    /// <param name="keys">List of names of code fragments to insert.</param>
    public string ConstructString(params string[] keys);
}
