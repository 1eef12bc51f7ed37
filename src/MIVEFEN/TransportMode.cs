/*
 * Two transport modes; unnumbered, so Slave is 0 and Master 1.
 */
namespace MIVEFEN
{
    public enum TransportMode
    {
        Slave,
        Master
    }
}
