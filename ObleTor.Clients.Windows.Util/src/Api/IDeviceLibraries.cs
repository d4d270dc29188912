/*
 * Declares a bindable list of device libraries, an optional on-device size, refresh and save, and
 * events for both.
 */
using System;
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Util.Api
{
    public interface IDeviceLibraries : IHasLoadingInfo
    {
        BindingList<IDeviceLibrary> Libraries { get; }

        long? OnDeviceSize { get; }
        void Refresh();
        void Save();

        event Action SaveSucceeded;
        event Action LibrariesRefreshed;
    }
}
