// Stand-in for RJCP.SerialPortStream's Parity; the values match System.IO.Ports.Parity.
namespace RJCP.IO.Ports
{
    public enum Parity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }
}
