/*
 * A compiler message: its text paired with a logger Severity.
 */
using Brirotra.Logger;

namespace Drarelix.Natrix.Object;

public struct CompileMessage
{
    public string Text;
    public Severity Severity;
}
