/*
 * Serves a data object received from a drop, returning it unchanged from GetDataObject; writing is
 * unsupported and throws NotSupportedException.
 */
using System;
using IDataObject = System.Windows.IDataObject;

namespace ObleTor.Clients.Windows.Util.Clipboard
{
    public class DropDataObjectSource : IDataObjectSource
    {
        /// <summary>
        /// Set once by the constructor and never replaced; it holds whatever was passed, including
        /// null.
        /// </summary>
        private IDataObject dataObject;

        public DropDataObjectSource(IDataObject dataObject)
        {
            this.dataObject = dataObject;
        }

        public IDataObject GetDataObject()
        {
            return dataObject;
        }

        public void SetDataObject(object dataObject)
        {
            throw new NotSupportedException("SetDataObject is not supported on DropDataObjectSource");
        }
    }
}
