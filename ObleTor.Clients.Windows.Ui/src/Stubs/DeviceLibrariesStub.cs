/*
 * Implements IDeviceLibraries with fixed answers and empty methods. The library list starts empty,
 * and Save, Cancel and Refresh do nothing. OnDeviceSize always returns 1456, LoadingInfo is always
 * null and SaveButtonsEnabled is always true.
 */
using ObleTor.Clients.Windows.Util.Api;
using System;
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Ui.Stubs
{
	public class DeviceLibrariesStub : IDeviceLibraries
	{
		public DeviceLibrariesStub()
		{
			Libraries = new BindingList<IDeviceLibrary>();
		}

		public void Cancel()
		{
		}

		public System.ComponentModel.BindingList<IDeviceLibrary> Libraries { get; set; }

		public void Save()
		{
		}

		public long? OnDeviceSize
		{
			get { return 1456; }
		}

		public ILoadingInfo LoadingInfo
		{
			get { return null; }
		}

		public void Refresh()
		{

		}

		public bool SaveButtonsEnabled
		{
			get { return true; }
		}


		public event Action SaveSucceeded;

		public event Action LibrariesRefreshed;
	}
}
