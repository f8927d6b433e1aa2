/*
 * Integer-keyed QParam store that supports key moves and file load and save.
 */
namespace Drarelix.Natrix.CompilerService;

public interface IQParamDict
{
    int Count { get; }

    void Move(int sourceKey, int destKey);

    bool TryGetValue(int id, out QParam value);

    void LoadQFile(string path, int bits = 16);

    void SaveQFile(string path);
}
