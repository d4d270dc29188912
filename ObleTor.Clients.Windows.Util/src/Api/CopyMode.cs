/*
 * Enumerates whether an operation copies or moves, with explicit values 0 and 1.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
    public enum CopyMode
    {
        Copy = 0,

        Move = 1
    }
}
