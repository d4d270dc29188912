using System;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui
{
	/// <summary>
	/// Names the node (by its path) that a view acted on.
	/// </summary>
	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(NodePath path)
		{
			Path = path;
		}

		public NodePath Path { get; private set; }
	}
}
