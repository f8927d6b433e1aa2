/*
 * Contract for producing integer ids, with NextId and a separate PeekId.
 */
namespace Drarelix.Natrix.Factory;

public interface IIdFactory
{
    int NextId();

    int PeekId();
}
