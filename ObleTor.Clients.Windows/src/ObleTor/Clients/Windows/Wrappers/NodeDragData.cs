using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Clipboard;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// The WPF side of dragging nodes: the drag data names the dragged nodes, and a drop reads
    /// either them or the files dropped from outside. Runs on the UI thread only.
    /// </summary>
    internal static class NodeDragData
    {
        public const string NodesFormat = "ObleTor.Nodes";

        public static void StartDrag(IList<INode> nodes)
        {
            new DragDataObjectSource().SetDataObject(DataFor(nodes));
        }

        /// <summary>
        /// Cut and Copy put the same data as a drag on the system clipboard.
        /// </summary>
        public static void CopyToClipboard(IList<INode> nodes)
        {
            new ClipboardDataObjectSource().SetDataObject(DataFor(nodes));
        }

        /// <summary>
        /// The files on the system clipboard when it holds files rather than this client's nodes.
        /// </summary>
        public static List<string> ClipboardFiles()
        {
            var data = new ClipboardDataObjectSource().GetDataObject();
            if (data == null || !data.GetDataPresent(DataFormats.FileDrop) || data.GetDataPresent(NodesFormat))
                return null;
            return ((string[])data.GetData(DataFormats.FileDrop)).ToList();
        }

        private static DataObject DataFor(IList<INode> nodes)
        {
            var data = new DataObject();
            data.SetData(NodesFormat, string.Join("\n", nodes.Select(n => n.ChannelPath)));
            data.SetText(string.Join("\n", nodes.Select(n => n.Title)));
            return data;
        }

        public static DropAction CreateDrop(DataStoreWrapper store, INode node, IDataObject dropData, ClipboardActionStyle style)
        {
            var source = new DropDataObjectSource(dropData).GetDataObject();
            List<string> files = null;
            List<INode> dragged = null;
            if (source.GetDataPresent(DataFormats.FileDrop))
                files = ((string[])source.GetData(DataFormats.FileDrop)).ToList();
            else if (source.GetDataPresent(NodesFormat))
                dragged = store.Dragged;
            return new DropAction(store, node, dragged, files, style);
        }
    }
}
