/*
 * Delegate that turns text into a sequence of code resources.
 */
using Drarelix.Natrix.ResourceManager.CodeResources;
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager;

public delegate IEnumerable<ICodeResource> ResourceParser(string text);
