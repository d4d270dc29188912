/*
 * Base for controls that preview the node bound as their DataContext. A change of DataContext, of
 * the node's NodeData or of the data's Stream leads to Load. Load skips work when the data hash is
 * unchanged; otherwise it unloads the old preview, resubscribes and calls the subclass's
 * LoadPreview once a stream exists. Subclasses read content through the lazily created
 * NodeDataFile or through NodeDataStream and NodeDataStreamAdaptor. Unload releases the file and
 * the adaptor, disposing them only when autoDispose is set. Handlers run inside
 * WithExceptionHandling, which logs and swallows CantDrawException.
 */
using System;
using ObleTor.Clients.Windows.Util.Api;
using ComponentModel = System.ComponentModel;
using IO = System.IO;
using System.Windows;
using NLog;
using System.Windows.Controls;
using System.Security.Cryptography;
using ObleTor.Clients.Windows.Ui.Services;

namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
    public abstract class NodePreviewerBase : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private INodeData nodeData;
        private NodeDataFile nodeDataFile;
        /// <summary>
        /// When false, Unload drops its references to the data file and stream adaptor without
        /// disposing them.
        /// </summary>
        private bool autoDispose;
        private StreamAdaptor nodeDataStreamAdaptor;
        /// <summary>
        /// DataHash of the content last shown, or null when nothing is shown; Load compares the
        /// current hash against it.
        /// </summary>
        private string hashOfLastPreview;

        /// <summary>
        /// The control stays hidden until a preview loads; the DataContextChanged hook is where all
        /// loading begins.
        /// </summary>
        public NodePreviewerBase( bool autoDispose = true )
        {
            Visibility = Visibility.Hidden;
            this.autoDispose = autoDispose;
            DataContextChanged += OnDataContextChanged;
        }

        protected abstract void LoadPreview();

        protected abstract void UnloadPreview();

        protected INode Node
        {
            get { return DataContext as INode; }
        }

        /// <summary>
        /// Created on first access and kept until Unload, so repeated reads within one LoadPreview
        /// share a single file.
        /// </summary>
        protected NodeDataFile NodeDataFile
        {
            get
            {
                if (nodeDataFile == null)
                    nodeDataFile = new NodeDataFile(Node);
                return nodeDataFile;
            }
        }

        /// <summary>
        /// Each read fetches the stream from NodeData again; it needs a node, and it is null when
        /// the node has no data.
        /// </summary>
        protected IO.Stream NodeDataStream
        {
            get
            {
                INodeData nodeData = Node.NodeData;
            
                return nodeData == null 
                    ? null
                    : nodeData.Stream;
            }
        }

        /// <summary>
        /// Created at most once per loaded preview; when Load finds it non-null after LoadPreview,
        /// it leaves the stream open for the adaptor.
        /// </summary>
        protected StreamAdaptor NodeDataStreamAdaptor
        {
            get
            {
                if ( nodeDataStreamAdaptor == null ) 
                {
                    IO.Stream stream = NodeDataStream;
                    if ( stream == null )
                    {
                        return null;
                    }
                    nodeDataStreamAdaptor = new StreamAdaptor(stream);
                }

                return nodeDataStreamAdaptor;
            }
        }

        /// <summary>
        /// Detaches from the old node and its data before loading for the new context, so their
        /// events no longer reach this control.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WithExceptionHandling(() =>
            {
                if (nodeData != null)
                {
                    nodeData.PropertyChanged -= OnNodeDataPropertyChanged;
                    nodeData = null;
                }

                var oldNode = e.OldValue as INode;
                if (oldNode != null)
                {
                    oldNode.PropertyChanged -= OnNodePropertyChanged;
                }

                Load();
            });
        }

        private void OnNodePropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs e)
        {
            WithExceptionHandling(()=>
            {
                // A null or empty property name means that all properties changed, so it also
                // triggers a reload.
                if (e.PropertyName == "NodeData"
                    || string.IsNullOrEmpty(e.PropertyName))
                {
                    logger.Debug("NodePropertyChanged on {0}.{1}", sender, e.PropertyName);
                    Load();
                }
            });
        }

        private void OnNodeDataPropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs e)
        {
            WithExceptionHandling(() =>
            {
                if (e.PropertyName == "Stream"
                    || string.IsNullOrEmpty(e.PropertyName))
                {
                    logger.Debug("NodeDataPropertyChanged on {0}.{1}", sender, e.PropertyName);
                    Load();
                }
            });
        }

        private void Load()
        {
            // An equal DataHash means the same content, so nothing is reloaded. A node with no
            // hash yet goes on, so that it is watched for its data.
            string newHash = HashOfCurrentStream();
            if (newHash != null && Equals(newHash, hashOfLastPreview))
            {
                logger.Trace("No change in stream, not changing previewer");
                return;
            }

            // Unload clears the last hash, so any early return below leaves the next Load free to
            // try again.
            Unload();

            if (Node == null)
                return;

            // Subscribing before the extension and stream checks lets a later NodeData change
            // retry the load; removing first keeps one subscription across reloads.
            Node.PropertyChanged -= OnNodePropertyChanged;
            Node.PropertyChanged += OnNodePropertyChanged;

            if (Node.FileExtension == null)
                return;

            if (nodeData != null)
                nodeData.PropertyChanged -= OnNodeDataPropertyChanged;
            nodeData = Node.NodeData;
            if (nodeData == null)
                return;
            nodeData.PropertyChanged += OnNodeDataPropertyChanged;

            IO.Stream stream = nodeData.Stream;
            if (stream == null)
            {
                logger.Debug("Node data stream is not yet available for {0}", Node);
                return;
            }

            try
            {
                logger.Debug("Invoking LoadPreview for {0}", Node);
                Visibility = Visibility.Visible;
                LoadPreview();
                // Set only after LoadPreview returns, so a load that throws is attempted again on
                // the next change.
                hashOfLastPreview = newHash;
            }
            finally
            {
                // A subclass that reads the stream directly has it disposed here, so it must be
                // done with the stream before LoadPreview returns. A subclass that created an
                // adaptor keeps the stream open until Unload.
                if ( stream != null && nodeDataStreamAdaptor == null ) 
                {
                    stream.Dispose();
                }
            }
        }

        private void Unload()
        {
            Visibility = Visibility.Hidden;
            UnloadPreview();

            if (nodeDataFile != null)
            {
                if (autoDispose)
                    nodeDataFile.Dispose();
                nodeDataFile = null;
            }

            if ( nodeDataStreamAdaptor != null ) 
            {   
                if (autoDispose)
                    nodeDataStreamAdaptor.Dispose();
                nodeDataStreamAdaptor = null;
            }
            hashOfLastPreview = null;
        }

        private string HashOfCurrentStream()
        {
            if (Node == null)
                return null;
            INodeData nodeData = Node.NodeData;
            return nodeData == null ? null : nodeData.DataHash;
        }

        /// <summary>
        /// Only CantDrawException is caught; any other exception propagates to whatever raised the
        /// event.
        /// </summary>
        protected virtual void WithExceptionHandling(Action action)
        {
            try
            {
                action();
            }
            catch(CantDrawException e)
            {
                logger.TraceException("Can't draw", e);
            }
        }

        protected class CantDrawException : Exception
        {
            public CantDrawException(string message) : base(message)
            {
            }

            public CantDrawException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }
    }
}
