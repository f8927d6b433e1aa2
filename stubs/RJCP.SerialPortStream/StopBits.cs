// Stand-in for RJCP.SerialPortStream's StopBits.
namespace RJCP.IO.Ports
{
    public enum StopBits
    {
        One = 0,
        One5 = 1,
        Two = 2
    }
}
