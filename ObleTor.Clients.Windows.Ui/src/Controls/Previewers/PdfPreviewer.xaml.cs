/*
 * Previews PDF nodes in a hosted AxAcroPDF control. It loads the node's data file with the toolbar
 * and page panel hidden, the page fitted to view and a single-page layout.
 */
namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
    using NLog;
    using System;
    using AxAcroPDFLib;

    
    /// <summary>
    /// Interaction logic for PdfPreviewer.xaml
    /// </summary>
    public partial class PdfPreviewer : NodePreviewerBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private AxAcroPDF viewer;

        public PdfPreviewer() : base(true)
        {
            // If the control cannot be created, the host is collapsed and an error text is shown
            // instead; viewer then stays null and LoadPreview does nothing.
            try
            {
                InitializeComponent();
                viewer = Host.Child as AxAcroPDF;
            }
            catch (Exception e)
            {
                if (Host != null)
                    Host.Visibility = System.Windows.Visibility.Collapsed;
                if (Error != null)
                {
                    Error.Visibility = System.Windows.Visibility.Visible;
                    Error.Text = "An error has occurred, ObleTor is unable to generate a preview.";
                }
                logger.ErrorException("An error has occurred, ObleTor is unable to generate a preview.", e);
            }
        }

        protected override void LoadPreview()
        {
            if (viewer != null && NodeDataFile != null)
            {
                viewer.LoadFile(NodeDataFile.Path);
                viewer.setShowToolbar(false);
                viewer.setPageMode("none");
                viewer.setView("Fit");
                viewer.setLayoutMode("SinglePage");
            }
        }

        /// <summary>
        /// Nothing is released here; the base class disposes the data file on unload, since
        /// autoDispose is true.
        /// </summary>
        protected override void UnloadPreview()
        {
        }
    }
}
