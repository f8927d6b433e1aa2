/*
 * Hands out increasing integer ids from a start value; NextId increments and returns, and PeekId
 * shows that next value without consuming it.
 */
namespace Drarelix.Natrix.Factory
{
    public class IdFactory : IIdFactory
    {
        private int _idCounter;
        public IdFactory(int start = 0)
        {
            _idCounter = start;
        }

        public int PeekId()
        {
            return _idCounter + 1;
        }

        public int NextId()
        {
            _idCounter++;
            return _idCounter;
        }
    }
}
