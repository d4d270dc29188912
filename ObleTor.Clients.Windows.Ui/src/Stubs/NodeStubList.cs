/*
 * An observable list of NodeStub items that satisfies INodeList. Its first and last entries are
 * exposed as Top and Bottom, and it never reports loading info.
 */
using ObleTor.Clients.Windows.Util;
using ObleTor.Clients.Windows.Util.Api;
using System.Collections.ObjectModel;

namespace ObleTor.Clients.Windows.Ui.Stubs
{
	public class NodeStubList : ObservableCollection<NodeStub>, INodeList
	{
		public NodeStub Top
		{
			get
			{
				// An empty list gives null for both Top and Bottom instead of throwing on an
				// index.
				if (Count == 0)
					return null;
				return this[0];
			}
		}
		public NodeStub Bottom
		{
			get
			{
				if (Count == 0)
					return null;
				return this[Count - 1];
			}
		}

		public ILoadingInfo LoadingInfo
		{
			get { return null; }
		}

		public NodeStubList()
		{
		}
	}
}
