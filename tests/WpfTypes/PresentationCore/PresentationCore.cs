// Test stand-in for WPF's PresentationCore: only the type that IDataStore names.
namespace System.Windows
{
    public interface IDataObject
    {
    }
}
