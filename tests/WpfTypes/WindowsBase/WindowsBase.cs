// Test stand-in for WPF's WindowsBase: only the type that ISimpleClient names.
namespace System.Windows.Threading
{
    public class Dispatcher
    {
    }
}
