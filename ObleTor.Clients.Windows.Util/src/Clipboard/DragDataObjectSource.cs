/*
 * Starts a drag-and-drop with a data object, allowing Copy or Move, where other sources would
 * write to the clipboard. Reading a data object back is not supported and throws.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using IDataObject = System.Windows.IDataObject;

namespace ObleTor.Clients.Windows.Util.Clipboard
{
    public class DragDataObjectSource : IDataObjectSource
    {
        public IDataObject GetDataObject()
        {
            throw new NotSupportedException("GetDataObject is not supported on DragDataObjectSource");
        }

        public void SetDataObject(object dataObject)
        {
            // Only a ComTypes data object can be passed to DoDragDrop, so any other object is
            // rejected with ArgumentException before a drag starts.
            var comTypesDataObject = dataObject as System.Runtime.InteropServices.ComTypes.IDataObject;
            if (comTypesDataObject == null)
                throw new ArgumentException("Could not cast to a ComTypes::IDataObject", "dataObject");
            var allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
            VirtualFileDataObject.DoDragDrop(null, comTypesDataObject, allowedEffects);
        }
    }
}
