// Stand-in for Prism.Navigation.Regions.IRegionManager (Prism 9 packages): callers only take it
// from the container; no regions are hosted.
namespace Prism.Navigation.Regions
{
    public interface IRegionManager
    {
    }

    public class RegionManager : IRegionManager
    {
    }
}
