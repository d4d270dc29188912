// Stand-in for parts of the DevComponents WPF control library that were not shipped with this
// project: the item container manager, which finds (and on request creates) the container that
// shows an item, for the grid's IItemsHost and for the tree's items controls.
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public class ItemContainerEventArgs : EventArgs
    {
        public ItemContainerEventArgs(FrameworkElement container)
        {
            Container = container;
        }

        public FrameworkElement Container { get; private set; }
        public bool Handled { get; set; }
    }

    public abstract class ItemContainerManager
    {
        private readonly List<FrameworkElement> realized = new List<FrameworkElement>();
        private readonly ItemsControl itemsControl;

        protected ItemContainerManager(IItemsHost hostContainer)
        {
            HostContainer = hostContainer;
        }

        internal ItemContainerManager(ItemsControl itemsControl)
        {
            this.itemsControl = itemsControl;
        }

        public IItemsHost HostContainer { get; private set; }

        public Panel Panel
        {
            get { return HostContainer == null ? null : HostContainer.ItemsHost; }
        }

        public IEnumerable<FrameworkElement> RealizedContainers
        {
            get { return realized; }
        }

        public IEnumerable<FrameworkElement> VisibleContainers
        {
            get { return realized.Where(c => c.Visibility == Visibility.Visible); }
        }

        public virtual IEnumerable<FrameworkElement> HiddenContainers
        {
            get { return realized.Where(c => c.Visibility != Visibility.Visible); }
        }

        public int ItemCount
        {
            get { return itemsControl != null ? itemsControl.Items.Count : HostContainer.Items.Count; }
        }

        public object ItemFromIndex(int index)
        {
            return itemsControl != null ? itemsControl.Items[index] : HostContainer.Items.GetItemAt(index);
        }

        public virtual object ItemFromContainer(FrameworkElement container)
        {
            return container.DataContext;
        }

        public FrameworkElement ContainerFromIndex(int index, bool createItemContainerIfNecessary)
        {
            return ContainerFromItem(ItemFromIndex(index), createItemContainerIfNecessary);
        }

        /// <summary>
        /// The container that shows the item; with createItemContainerIfNecessary, one is made
        /// when the item has none yet. Null when the item is not among the host's items.
        /// </summary>
        public FrameworkElement ContainerFromItem(object item, bool createItemContainerIfNecessary)
        {
            if (itemsControl != null)
            {
                var generated = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (generated == null && createItemContainerIfNecessary && itemsControl.Items.Contains(item))
                {
                    itemsControl.ApplyTemplate();
                    itemsControl.UpdateLayout();
                    generated = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                }
                return generated;
            }

            var container = realized.FirstOrDefault(c => Equals(ItemFromContainer(c), item));
            if (container == null && createItemContainerIfNecessary && HostContainer.Items.Contains(item))
            {
                container = HostContainer.IsItemItsOwnContainer(item) ? (FrameworkElement)item : HostContainer.GetContainerForItem(item);
                HostContainer.PrepareContainer(container, item);
                realized.Add(container);
            }
            return container;
        }

        public void Clear(bool keepSelected, bool clearContainers)
        {
            foreach (var container in realized.ToList())
            {
                var args = new ItemContainerEventArgs(container);
                if (keepSelected)
                    OnContainerVirtualizing(args);
                else
                    Release(container);
            }
        }

        protected virtual void OnContainerVirtualizing(ItemContainerEventArgs e)
        {
            Release(e.Container);
        }

        private void Release(FrameworkElement container)
        {
            realized.Remove(container);
            HostContainer.ClearContainer(container);
        }
    }

    public class GroupItemContainerManager : ItemContainerManager
    {
        public GroupItemContainerManager(AdvGroupItem group) : base(group)
        {
        }
    }

    internal class TreeItemContainerManager : ItemContainerManager
    {
        public TreeItemContainerManager(ItemsControl itemsControl) : base(itemsControl)
        {
        }
    }
}
