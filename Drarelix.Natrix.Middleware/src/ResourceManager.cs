/*
 * Extends the code resource manager so that a reset clears the base state and then, unless told
 * otherwise, reloads the resources embedded in this assembly; the constructor performs that reset.
 */
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;

namespace Drarelix.Natrix.Middleware
{
    public class ResourceManager: Drarelix.Natrix.ResourceManager.CodeResourceManager
    {
        public ResourceManager(bool loadEmbeddedResources = true)
        {
            Reset(loadEmbeddedResources);
        }
        /// <inheritdoc/>
        public void Reset(bool  loadEmbeddedResources = true)
        {
            base.Reset();
            if(loadEmbeddedResources)
            {
                LoadAssembly(System.Reflection.Assembly.GetExecutingAssembly(), true);
            }
        }
    }
}
