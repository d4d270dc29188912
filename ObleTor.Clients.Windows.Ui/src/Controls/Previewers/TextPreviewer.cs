/*
 * Shows a node's content stream as wrapped, read-only text in a scrolling text box.
 */
using System.IO;
using System.Windows.Controls;

namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
	/// <summary>
	/// Shows a text document, read only.
	/// </summary>
	public class TextPreviewer : NodePreviewerBase
	{
		private readonly TextBox contentArea = new TextBox
		{
			IsReadOnly = true,
			TextWrapping = System.Windows.TextWrapping.Wrap,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto
		};

		public TextPreviewer() : base(true)
		{
			Content = contentArea;
		}

		protected override void LoadPreview()
		{
			// Reads the stream to its end in one go; disposing the reader also disposes
			// NodeDataStream.
			using (var reader = new StreamReader(NodeDataStream))
				contentArea.Text = reader.ReadToEnd();
		}

		protected override void UnloadPreview()
		{
			contentArea.Text = null;
		}
	}
}
