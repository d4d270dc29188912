/*
 * Implements IDeviceLibrary as a plain property bag. Every member is an auto-property that keeps
 * whatever is assigned, with no checks and no logic of its own.
 */
using ObleTor.Clients.Windows.Util.Api;
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Ui.Stubs
{
	public class LibraryStub : IDeviceLibrary
	{
		public long Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public long? Size { get; set; }

		public bool IsOnDevice { get; set; }

		public bool IsForcedSync { get; set; }

		public SharedState Shared { get; set; }

		public bool IsEditable { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
