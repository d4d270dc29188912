using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.Commands;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Extensions;
using System.Collections;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
    using NLog;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Threading;
   
    #pragma warning disable 67
    public class ContextMenuViewModel : INotifyPropertyChanged
    {
        private readonly static Logger logger = LogManager.GetCurrentClassLogger();

        private NavigatorViewModel model;
        private IList<Control> loadingItems;
        private MenuItem newLibraryControl;
        private IDeviceLibraries deviceLibraries;        
 
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Control> AddToLibrarySubItems { get; private set; }


        /// <summary>
        /// Must run on an STA thread. Only then are the loading placeholder and the "New
        /// Library..." item built, and ContextMenuOpened and the refresh handler both use them.
        /// </summary>
        public ContextMenuViewModel(NavigatorViewModel m)
        {
            model = m;
            model.PropertyChanged += OnParentPropertyChanged;
            AddToLibrarySubItems = new ObservableCollection<Control>();

            // If the apartment state is STA, we can get at some of the CLR objects on the
            // STA thread. This allows us to prepare individual menu controls on the STA thread.

            if (Thread.CurrentThread.ApartmentState != ApartmentState.STA)
                return;

            PrepareLoadingItems();
            SetLoadingState();
        }


        /// <summary>
        /// A new command with no target library is checked on each read. OnParentPropertyChanged
        /// raises the change so bindings re-read it when the selection changes.
        /// </summary>
        public bool AddToLibraryViable
            { get { return new AddToLibraryCommand(model, null).CanExecute(null); } }


        private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedNode") // property changed is set to selected node
                PropertyChanged.Raise(this, x => x.AddToLibraryViable);
        }


        public void ContextMenuOpened()
        {
            // If policy forbids it, the submenu keeps whatever it last showed.
            if (!model.SecurityPolicy.IsAllowAdvancedLibManagement)
                return;

            SubscribeToDeviceLibraries();
            // Before login there is no data store and so no libraries to show.
            if (deviceLibraries == null)
                return;

            SetLoadingState();
            newLibraryControl.Command = new AddToLibraryCommand(model, null);
            deviceLibraries.Refresh();
        }


        // Subscribing to device libraries in the view model instead of the view itself because
        // we don't want to pull in windows components for unit testing.

        private void SubscribeToDeviceLibraries()
        {
            // Subscribe once per data store, so that opening the menu again does not attach the
            // handler a second time, and a new login's store replaces the old one.
            var store = model.SimpleClient.DataStore;
            if (store == null || store.DeviceLibraries == deviceLibraries)
                return;

            if (deviceLibraries != null)
                deviceLibraries.LibrariesRefreshed -= DeviceLibraries_LibrariesRefreshed;
            deviceLibraries = store.DeviceLibraries;
            deviceLibraries.LibrariesRefreshed += DeviceLibraries_LibrariesRefreshed;
        }


        /// <summary>
        /// Rebuilds the submenu in this order: "New Library...", a separator, editable on-device
        /// libraries, a separator, then the other editable libraries.
        /// </summary>
        private void DeviceLibraries_LibrariesRefreshed()
        {
            var readOnly = new List<IDeviceLibrary>();
            var editable = new List<IDeviceLibrary>();
            
            foreach (var d in deviceLibraries.Libraries) {
                if (d.IsOnDevice)
                    readOnly.Add(d);
                else
                    editable.Add(d);
            }

            // Clear first because newLibraryControl is the same instance shown in the loading
            // state, so it must appear only once.
            AddToLibrarySubItems.Clear();
            AddToLibrarySubItems.Add(newLibraryControl);
            AddToLibrarySubItems.Add(new Separator());

            AddLibraryMenuItems(readOnly);
            AddToLibrarySubItems.Add(new Separator());

            AddLibraryMenuItems(editable);
        }


        private void AddLibraryMenuItems(IList<IDeviceLibrary> libs)
        {
            foreach (var l in libs) {
                // Libraries that are not editable are skipped, so either group may end up empty.
                if (!l.IsEditable)
                    continue;

                var item = new MenuItem();
                item.Header = l.Name;
                item.Command = new AddToLibraryCommand(model, l);
                AddToLibrarySubItems.Add(item);
            }
        }


        private void SetLoadingState()
        {
            AddToLibrarySubItems.Clear();
            foreach (var c in loadingItems)
                AddToLibrarySubItems.Add(c);
        }


        private void PrepareLoadingItems()
        {
            newLibraryControl = new MenuItem();
            newLibraryControl.Header = "New Library...";

            var sep1 = new Separator();

            var loadingControl = new MenuItem();
            loadingControl.Header = "Loading...";
            loadingControl.FontStyle = FontStyles.Italic;
            loadingControl.IsEnabled = false;

            loadingItems = new List<Control>() {                 
                newLibraryControl,
                sep1,
                loadingControl
            };
        }
    }
}
