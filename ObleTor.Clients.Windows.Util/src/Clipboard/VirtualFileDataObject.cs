namespace ObleTor.Clients.Windows.Util.Clipboard
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Starts an OLE drag of a COM data object, as WPF's DragDrop does for its own data objects.
    /// </summary>
    public static class VirtualFileDataObject
    {
        public static DragDropEffects DoDragDrop(DependencyObject source, System.Runtime.InteropServices.ComTypes.IDataObject data, DragDropEffects allowed)
        {
            int finalEffect;
            // finalEffect receives the effect the drop target chose. DragDropEffects uses the same
            // bit values as OLE, so the cast carries it straight over.
            DoDragDrop(data, new DropSource(), (int)allowed, out finalEffect);
            return (DragDropEffects)finalEffect;
        }

        [DllImport("ole32.dll")]
        private static extern int DoDragDrop(System.Runtime.InteropServices.ComTypes.IDataObject dataObject, IDropSource dropSource, int allowedEffects, out int finalEffect);

        /// <summary>
        /// ComImport with this Guid makes the object usable as the native interface. The method
        /// order must match the native vtable.
        /// </summary>
        [ComImport, Guid("00000121-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDropSource
        {
            [PreserveSig]
            int QueryContinueDrag(int escapePressed, uint keyState);

            [PreserveSig]
            int GiveFeedback(uint effect);
        }

        private class DropSource : IDropSource
        {
            private const int DRAGDROP_S_DROP = 0x00040100;
            private const int DRAGDROP_S_CANCEL = 0x00040101;
            private const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;
            private const uint MK_LBUTTON = 0x1;

            public int QueryContinueDrag(int escapePressed, uint keyState)
            {
                // Pressing Escape cancels the drag.
                if (escapePressed != 0)
                    return DRAGDROP_S_CANCEL;
                // Releasing the left button drops, while returning 0 keeps the drag going.
                return (keyState & MK_LBUTTON) == 0 ? DRAGDROP_S_DROP : 0;
            }

            public int GiveFeedback(uint effect)
            {
                // OLE draws its standard cursors for each effect.
                return DRAGDROP_S_USEDEFAULTCURSORS;
            }
        }
    }
}
