/*
 * Previews a node as an image produced by a ThumbnailGenerator. Each load cancels any running
 * generator and starts a new one for the node's data file, and the generator's callback sets the
 * image.
 */
using System.Drawing;
using ObleTor.Clients.Windows.Ui.Services;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
    /// <summary>
    /// Interaction logic for ShellThumbnailPreviewer.xaml
    /// </summary>
    public partial class ShellThumbnailPreviewer : NodePreviewerBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept only for log messages, which name the file even after the base class has dropped
        /// its reference.
        /// </summary>
        private ThumbnailGenerator imageUpdater;
        private string path;

        /// <summary>
        /// Passes false, so Unload in the base class drops the data file without disposing it.
        /// </summary>
        public ShellThumbnailPreviewer()
            : base(false)
        {
            InitializeComponent();
        }

        protected override void LoadPreview()
        {
            logger.Debug("Creating GenerateImageSource task for {0}", NodeDataFile);
            var dataFile = NodeDataFile;
            path = dataFile.Path;
            StartImageUpdate( dataFile );
        }

        private void StartImageUpdate(NodeDataFile nodeDataFile)
        {
            CancelImageUpdate();
            // Requests a 1024 by 1024 image; the callback assigns whatever bitmap it receives to
            // the image control.
            var size = new Size( 1024, 1024 );
            imageUpdater = new ThumbnailGenerator(nodeDataFile, size, bitmapImage =>
            {
                logger.Debug( "Setting content area image source for {0}", path );
                ContentArea.Source = bitmapImage;
                logger.Debug( "Set content area image source for {0}", path );
            });
        }

        protected override void UnloadPreview()
        {
            CancelImageUpdate();
            logger.Debug("Unsetting content area {0}", path);
            ContentArea.Source = null;
            logger.Debug("Unload done for {0}", path);
        }

        private void CancelImageUpdate()
        {
            if ( imageUpdater != null )
            {
                logger.Debug("Cancelling GenerateImageSource for {0}", path);
                imageUpdater.Cancel();
            }
        }
    }
}
