/*
 * Sets up a move for a failed upload. It keeps the failure and proposes a new title from the
 * bottom node of the server-side path, or from the client-side path when there is no server-side
 * path. It also opens a navigator at the failure's parent path, wired to the given client.
 */
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
	public class MoveFileViewModel
	{
		internal MoveFileViewModel(IUploadFailure uploadFailure, ISimpleClient client)
		{
			UploadFailure = uploadFailure;
			NewTitle = uploadFailure.ServerSidePath != null ? uploadFailure.ServerSidePath.Bottom.Title : uploadFailure.ClientSidePath.Bottom.Title;
			NewLocation = new NavigatorViewModel(uploadFailure.ParentPath) { SimpleClient = client };
		}

		public IUploadFailure UploadFailure { get; set; }
		public string NewTitle { get; set; }
		public NavigatorViewModel NewLocation { get; set; }
	}
}
