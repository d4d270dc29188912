/*
 * Holds a settable root node and has no other state or behaviour.
 */
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Stubs
{
	public class DataStoreStub
	{
		public NodeStub RootNode { get; set; }
	}
}
