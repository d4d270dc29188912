/*
 * Declares one device library: its ID, editable name and description, nullable size, on-device and
 * forced-sync flags, sharing state and editability.
 */
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Util.Api
{
    public interface IDeviceLibrary : INotifyPropertyChanged
    {
        long Id { get; }
        string Name { get; set; }
        string Description { get; set; }

        long? Size { get; }
        bool IsOnDevice { get; set; }
        bool IsForcedSync { get; set; }
        SharedState Shared { get; }
        bool IsEditable { get; }
    }
}
