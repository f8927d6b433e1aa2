/*
 * Creates one shared SensorService the first time Instance is read and returns it after that.
 */
namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    public static class SensorServiceSingleton
    {
        private static ISensorService? _instance;

        public static ISensorService Instance
        {
            get { return _instance ??= new SensorService(); }
        }
    }
}
