/*
 * Previews an HTML node by pointing the browser control at the local path of the node's data file,
 * and at about:blank on unload so the previous page is dropped.
 */
namespace ObleTor.Clients.Windows.Ui.Controls.Previewers {
    using System;
    
    /// <summary>
    /// Interaction logic for HtmlPreviewer.xaml
    /// </summary>
    public partial class HtmlPreviewer : NodePreviewerBase {
        public HtmlPreviewer() : base(true) {
            InitializeComponent();
        }

        protected override void LoadPreview() {
            var source = new Uri(NodeDataFile.Path);
            ContentArea.Navigate(source);
        }

        protected override void UnloadPreview() {
            ContentArea.Navigate("about:blank");
        }
    }
}
