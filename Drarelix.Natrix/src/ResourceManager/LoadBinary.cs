/*
 * Delegate that returns a byte array for a given path.
 */
namespace Drarelix.Natrix.ResourceManager;

public delegate byte[] LoadBinary(string path);
