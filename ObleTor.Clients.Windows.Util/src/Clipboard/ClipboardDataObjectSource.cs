/*
 * Passes IDataObjectSource reads and writes straight to the system clipboard through the WPF
 * Clipboard class, with no checks or conversion.
 */
using System.Windows;

namespace ObleTor.Clients.Windows.Util.Clipboard
{
    public class ClipboardDataObjectSource : IDataObjectSource
    {
        public IDataObject GetDataObject()
        {
            return System.Windows.Clipboard.GetDataObject();
        }

        public void SetDataObject(object dataObject)
        {
            System.Windows.Clipboard.SetDataObject(dataObject);
        }
    }
}
