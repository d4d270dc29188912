using System.Windows.Media.Imaging;

namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
    /// <summary>
    /// Interaction logic for ImagePreviewer.xaml
    /// </summary>
    public partial class ImagePreviewer : NodePreviewerBase
    {
        public ImagePreviewer() : base(true)
        {
            InitializeComponent();
        }

        protected override void LoadPreview()
        {
            // The base disposes the node data stream after this returns, unless
            // NodeDataStreamAdaptor was created.
            var stream = NodeDataStream;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            // Decoded at once, as the stream is disposed when this returns.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();

            ContentArea.Source = bitmap;
        }

        protected override void UnloadPreview()
        {
            // Releases the bitmap built from the node stream.
            ContentArea.Source = null;
        }
    }
}
