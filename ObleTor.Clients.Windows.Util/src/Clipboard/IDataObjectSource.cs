/*
 * Returns a WPF IDataObject, and accepts any object as the new one.
 */
namespace ObleTor.Clients.Windows.Util.Clipboard
{
    using System.Windows;

    public interface IDataObjectSource
    {
        IDataObject GetDataObject();
        void SetDataObject(object dataObject);
    }
}
