/*
 * Declares an internal static Initialize method whose empty body does nothing when called.
 */
namespace QuaneniaSoftware.Internal
{
    internal class StartupInitializer
    {
        internal static void Initialize()
        {
        }
    }
}
