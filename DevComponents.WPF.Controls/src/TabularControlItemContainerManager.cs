/*
 * Manages the item containers of a row-based tabular control. It waits until the control and its
 * items panel exist, then hooks column, pin, row-height, scroll and size events so that each one
 * leads to the derived class's UpdateLayout. Layout requests are merged by ScheduleUpdateLayout,
 * which queues at most one PerformPendingLayout on the dispatcher, and a pass ends in
 * OnLayoutUpdated, which hands the viewport and extent figures to the panel. Rows pinned to the
 * top or bottom stay realized, are left out of hidden containers, are subtracted from the
 * available height and can get separator elements. Rows that are not realized can be created and
 * temporarily connected while a sequence of them is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Base for container managers of AdvTabularControl; derived classes supply UpdateLayout and
    /// finish each pass by calling OnLayoutUpdated.
    /// </summary>
    public abstract class TabularControlItemContainerManager : ItemContainerManager
    {
        /// <summary>
        /// Initialize runs later in every case: at once-only Loaded when the items host is missing
        /// and the control is not loaded yet, at Loaded dispatcher priority when it is loaded but
        /// has no items host, and at Send priority when the items host already exists.
        /// </summary>
        protected TabularControlItemContainerManager(AdvTabularControl table)
            : base(table)
        {
            if (table.ItemsHost == null)
            {
                if (!table.IsLoaded)
                {
                    // Only the first load initializes; a later one would subscribe again.
                    RoutedEventHandler onLoaded = null;
                    onLoaded = (a, b) => { table.Loaded -= onLoaded; Initialize(); };
                    table.Loaded += onLoaded;
                }
                else
                    table.Dispatcher.BeginInvoke(new Action(Initialize), DispatcherPriority.Loaded);
            }
            else
                table.Dispatcher.BeginInvoke(new Action(Initialize), DispatcherPriority.Send);
        }
        /// <summary>
        /// Zero between bursts of height changes; otherwise a counter started at 1 or 2 by
        /// HandleSizeChanged and reset to 0 at ApplicationIdle.
        /// </summary>
        private int _ScrollBarVisibilityChanges = 0;
        /// <summary>
        /// True from the moment UpdatingLayout becomes true until a queued dispatcher operation
        /// clears it after UpdatingLayout turns false; while it is set, panel height changes
        /// schedule no layout.
        /// </summary>
        private bool _DispatchPendingForUpdateLayout;
        /// <summary>
        /// Deferred to Loaded priority so the pin change can take effect before the separators are
        /// rebuilt, then a layout is queued at Send priority.
        /// </summary>
        protected virtual void HandleRowPinChanged(object sender, RoutedEventArgs e)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() =>
            {
                SetupPinnedRowsSeparators((AdvTabularControlPanel)Panel);
                ScheduleUpdateLayout(DispatcherPriority.Send);
            }), DispatcherPriority.Loaded);
        }
        /// <summary>
        /// A row height set by the user changes how many rows fit, so the layout is recomputed at
        /// once instead of being queued.
        /// </summary>
        protected virtual void HandleUserSetRowHeight(object sender, RoutedEventArgs e)
        {
            UpdateLayout();
        }
        /// <summary>
        /// The ScrollViewer and Panel may not exist yet when this runs, so each set of handlers is
        /// hooked now or retried at Loaded priority.
        /// </summary>
        private void Initialize()
        {
            var table = (AdvTabularControl)HostContainer;
            table.ColumnDefinitionsChanged += (a, b) => Reload();
            table.AddHandler(AdvRowControl.PinChangedEvent, new RoutedEventHandler(HandleRowPinChanged));
            table.AddHandler(AdvRowControl.UserSetHeightEvent, new RoutedEventHandler(HandleUserSetRowHeight));
            if (ScrollViewer == null)
                table.Dispatcher.BeginInvoke(new Action(SetupScrollViewerEventHandlers), DispatcherPriority.Loaded);
            else
                SetupScrollViewerEventHandlers();
            if (Panel != null)
                SetupPanelDependentItems();
            else
                table.Dispatcher.BeginInvoke(new Action(SetupPanelDependentItems), DispatcherPriority.Loaded);
        }
        /// <summary>
        /// The deferred call can still find no panel; UpdateLayout runs in either case.
        /// </summary>
        private void SetupPanelDependentItems()
        {
            var panel = (AdvTabularControlPanel)Panel;
            if (panel != null)
            {
                panel.SizeChanged += (s, e) =>
                    {
                        // Width changes are ignored, and so are height changes while a layout pass
                        // is under way or its pending flag has not been cleared yet.
                        if (e.HeightChanged && !_DispatchPendingForUpdateLayout)
                            ScheduleUpdateLayout(DispatcherPriority.ContextIdle);
                    };

                SetupPinnedRowsSeparators(panel);
            }

            UpdateLayout();
        }
        /// <summary>
        /// Keeps at most one separator per pin side in the panel's children: each is created when
        /// rows are pinned on that side, moved to the adjacent pinned row, and removed when that
        /// side has no pinned rows or separators are turned off.
        /// </summary>
        private void SetupPinnedRowsSeparators(AdvTabularControlPanel panel)
        {
            var host = (AdvTabularControl)HostContainer;
            bool showSeparator = host.ShowPinnedColumnOrRowSeparator;
            if (showSeparator)
            {
                if (TopPinnedContainers.HasItems())
                {
                    if (TopPinnedRowsSeparator == null)
                    {
                        TopPinnedRowsSeparator = new PinnedRowsSeparator() { Pin = RowPin.Top };
                        panel.Children.Add(TopPinnedRowsSeparator);
                    }

                    // The last realized top-pinned row is the one nearest the scrolling rows.
                    TopPinnedRowsSeparator.AdjacentPinnedRow = TopPinnedContainers.LastOrDefault();
                }
                else if (TopPinnedRowsSeparator != null)
                {
                    panel.Children.Remove(TopPinnedRowsSeparator);
                    TopPinnedRowsSeparator = null;
                }

                if (BottomPinnedContainers.HasItems())
                {
                    if (BottomPinnedRowsSeparator == null)
                    {
                        BottomPinnedRowsSeparator = new PinnedRowsSeparator() { Pin = RowPin.Bottom };
                        panel.Children.Add(BottomPinnedRowsSeparator);
                    }

                    // BottomPinnedContainers is reversed, so LastOrDefault gives the first
                    // realized bottom-pinned row.
                    BottomPinnedRowsSeparator.AdjacentPinnedRow = BottomPinnedContainers.LastOrDefault();
                }
                else if (BottomPinnedRowsSeparator != null)
                {
                    panel.Children.Remove(BottomPinnedRowsSeparator);
                    BottomPinnedRowsSeparator = null;
                }
            }
            else
            {
                if (BottomPinnedRowsSeparator != null)
                {
                    panel.Children.Remove(BottomPinnedRowsSeparator);
                    BottomPinnedRowsSeparator = null;
                }
                if (TopPinnedRowsSeparator != null)
                {
                    panel.Children.Remove(TopPinnedRowsSeparator);
                    TopPinnedRowsSeparator = null;
                }
            }
        }
        bool _UpdatingLayout;
        /// <summary>
        /// Setting true marks a dispatch as pending at once; setting false clears that mark only
        /// through a queued dispatcher operation, so size changes raised before it runs are still
        /// ignored.
        /// </summary>
        public bool UpdatingLayout
        {
            get { return _UpdatingLayout; }
            set
            {
                if (value != _UpdatingLayout)
                {
                    _UpdatingLayout = value;
                    if (_UpdatingLayout)
                        _DispatchPendingForUpdateLayout = true;
                    else
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => _DispatchPendingForUpdateLayout = false));
                }
            }
        }
        /// <summary>
        /// ScrollChanged is only hooked when the viewer scrolls its content logically; size
        /// handling is always hooked.
        /// </summary>
        private void SetupScrollViewerEventHandlers()
        {
            var scrollViewer = ScrollViewer;
            if (scrollViewer == null)
                return;
            if (scrollViewer.CanContentScroll)
                scrollViewer.ScrollChanged += HandleScrollChanged;
            // If no ScrollContentPresenter is in the template yet, the lookup is retried once at
            // Loaded priority with dispatched set to true.
            if (!SetupSizeChangedEventHandler(false))
                scrollViewer.Dispatcher.BeginInvoke(new Func<bool, bool>(SetupSizeChangedEventHandler), DispatcherPriority.Loaded, new object[] { true });
        }
        /// <summary>
        /// Prefers the ScrollContentPresenter's size; on the dispatched retry without one it falls
        /// back to the control's own SizeChanged, so a handler is always attached by then.
        /// </summary>
        private bool SetupSizeChangedEventHandler(bool dispatched)
        {
            var scrollContentPresenter = ScrollViewer.GetFirstDescendent<ScrollContentPresenter>();
            if (scrollContentPresenter != null)
            {
                scrollContentPresenter.SizeChanged += HandleSizeChanged;
                return true;
            }
            if (!dispatched)
                return false;

            ((AdvTabularControl)HostContainer).SizeChanged += HandleSizeChanged;
            return true;
        }
        /// <summary>
        /// Counts horizontal scroll bar flips within one idle period. For example, the first height
        /// change with the bar visible sets 1; a later change with it visible makes 2, one with it
        /// collapsed makes 3, one visible again makes 4, and from then on height changes skip
        /// UpdateLayout until the ApplicationIdle reset to 0.
        /// </summary>
        protected virtual void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                if (_ScrollBarVisibilityChanges == 0)
                {
                    _ScrollBarVisibilityChanges = ScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? 1 : 2;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => _ScrollBarVisibilityChanges = 0), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    if (_ScrollBarVisibilityChanges % 2 == 0)
                    {
                        if (ScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Collapsed)
                            _ScrollBarVisibilityChanges++;
                    }
                    else if (ScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                        _ScrollBarVisibilityChanges++;
                }
                // The layout receives the height delta, e.g. 400 to 383 passes -17.
                if (_ScrollBarVisibilityChanges <= 3)
                    UpdateLayout(e.NewSize.Height - e.PreviousSize.Height);
            }
        }
        protected virtual void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Horizontal scrolling doesn't change which rows are visible, so only vertical changes
            // relayout.
            if (e.VerticalChange != 0)
                UpdateLayout();
        }
        protected ScrollViewer ScrollViewer
        {
            get
            {
                var hostContainer = HostContainer as AdvTabularControl;
                return hostContainer == null ? null : hostContainer.ScrollViewer;
            }
        }
        /// <summary>
        /// False when the host is not an AdvTabularControl; otherwise true for any ScrollMode other
        /// than Normal.
        /// </summary>
        protected bool ScrollByItem
        {
            get
            {
                AdvTabularControl hostContainer = HostContainer as AdvTabularControl;
                return hostContainer == null ? false : hostContainer.ScrollMode != ScrollMode.Normal;
            }
        }
        /// <summary>
        /// Rows map to their Item and group items to their group's Group; any other container goes
        /// to the base class.
        /// </summary>
        public override object ItemFromContainer(FrameworkElement container)
        {
            var item = container as AdvRowControl;
            if (item != null)
                return item.Item;
            var group = container as AdvGroupItem;
            return group == null ? base.ItemFromContainer(container) : group.Group.Group;
        }
        static Func<AdvRowControl, bool> PinnedFilter = r => r.Pin != RowPin.NotPinned;
        /// <summary>
        /// Starts with the panel's available height and the item count, then subtracts each
        /// realized pinned row's height and count and each separator's height plus vertical
        /// margins. For example, 500 with 100 items, two pinned rows of 25 and a top separator 2
        /// high with margins 1 and 1 gives 446 and a logical extent of 98.
        /// </summary>
        protected double GetAvailableHeight(out int logicalExtent)
        {
            logicalExtent = ItemCount;
            double height = ((AdvTabularControlPanel)Panel).AvailableHeight;
            // In the designer an unbounded panel returns a fixed 200, and logicalExtent stays at
            // ItemCount.
            if (double.IsInfinity(height) && DesignerProperties.GetIsInDesignMode(Panel))
                return 200;
            var realizedRows = RealizedContainers.OfType<AdvRowControl>().Where(PinnedFilter).ToList();
            foreach (var row in realizedRows)
            {
                height -= row.ActualHeight;
                logicalExtent--;
            }
            if (TopPinnedRowsSeparator != null)
                height -= TopPinnedRowsSeparator.ActualHeight + TopPinnedRowsSeparator.Margin.Top + TopPinnedRowsSeparator.Margin.Bottom;
            if (BottomPinnedRowsSeparator != null)
                height -= BottomPinnedRowsSeparator.ActualHeight + BottomPinnedRowsSeparator.Margin.Top + BottomPinnedRowsSeparator.Margin.Bottom;
            return height;
        }
        public double GetAvailableHeight()
        {
            return GetAvailableHeight(out _);
        }
        /// <summary>
        /// Elements that are not rows, such as group items, always pass; only pinned rows are
        /// dropped.
        /// </summary>
        public IEnumerable<FrameworkElement> UnpinnedContainers
        {
            get
            {
                foreach (FrameworkElement element in VisibleContainers)
                {
                    var row = element as AdvRowControl;
                    if (row == null || row.Pin == RowPin.NotPinned)
                        yield return element;
                }
            }
        }
        public IEnumerable<AdvRowControl> TopPinnedContainers
        {
            get { return RealizedContainers.OfType<AdvRowControl>().Where(r => r.Pin == RowPin.Top); }
        }
        public IEnumerable<AdvRowControl> BottomPinnedContainers
        {
            // Reversed so that the bottom-most realized pinned row comes first.
            get { return RealizedContainers.OfType<AdvRowControl>().Where(r => r.Pin == RowPin.Bottom).Reverse(); }
        }
        /// <summary>
        /// Lazily walks every item index: realized rows are reused, other items get a new container
        /// that is temporarily connected. The temporary-connection sequence stays open until the
        /// enumeration ends or the enumerator is disposed, and indexes whose container is not a row
        /// are skipped.
        /// </summary>
        public IEnumerable<AdvRowControl> AllContainersTemporary
        {
            get
            {
                var table = HostContainer as AdvTabularControl;
                if (table != null)
                {
                    using (AdvRowControl.BeginTemporaryConnectionSequence())
                    {
                        for (int i = 0; i < ItemCount; i++)
                        {
                            var row = ContainerFromIndex(i, false) as AdvRowControl;
                            if (row == null)
                            {
                                object item = ItemFromIndex(i);
                                row = HostContainer.GetContainerForItem(item) as AdvRowControl;
                                if (row != null)
                                    row.TemporaryConnect(table, item);
                            }
                            if (row != null)
                                yield return row;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Merges requests: while one is queued, or if no panel exists, further calls do nothing.
        /// </summary>
        protected internal void ScheduleUpdateLayout(DispatcherPriority dispatcherPriority = DispatcherPriority.Send)
        {
            if (UpdateLayoutPending || Panel == null)
                return;
            UpdateLayoutPending = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(PerformPendingLayout), dispatcherPriority);
        }
        /// <summary>
        /// Walks the inclusive range startIndex..lastIndex like AllContainersTemporary, but a
        /// realized container that is not an AdvRowControl throws at the cast.
        /// </summary>
        protected internal virtual IEnumerable<AdvRowControl> GetContainerSequence(int startIndex, int lastIndex)
        {
            var table = HostContainer as AdvTabularControl;
            using (AdvRowControl.BeginTemporaryConnectionSequence())
            {
                for (int i = startIndex; i <= lastIndex; i++)
                {
                    var row = (AdvRowControl)ContainerFromIndex(i, false);
                    if (row == null)
                    {
                        object item = ItemFromIndex(i);
                        row = HostContainer.GetContainerForItem(item) as AdvRowControl;
                        if (row != null)
                            row.TemporaryConnect(table, item, true);
                    }
                    if (row != null)
                        yield return row;
                }
            }
        }
        protected override void OnContainerVirtualizing(ItemContainerEventArgs e)
        {
            // Group items are no rows and are virtualized as usual.
            var container = e.Container as AdvRowControl;
            if (container != null && (container.IsSelected || container.IsCellSelectedWithin || container.Pin != RowPin.NotPinned || container.IsKeyboardFocusWithin))
                // if container is selected or has keyboard focus keep it in visual tree
                e.Handled = true;

            if (!e.Handled)
                base.OnContainerVirtualizing(e);
        }
        /// <summary>
        /// The flag is cleared before the layout so a request made during UpdateLayout queues a new
        /// pass.
        /// </summary>
        private void PerformPendingLayout()
        {
            UpdateLayoutPending = false;
            UpdateLayout();
        }
        /// <summary>
        /// Drops the containers and queues a layout at Send priority; column definition changes
        /// lead here.
        /// </summary>
        public void Reload()
        {
            Clear(false, true);
            ScheduleUpdateLayout(DispatcherPriority.Send);
        }
        /// <summary>
        /// Sets key properties on ItemsPanel and updates layout.
        /// </summary>
        /// <param name="viewportHeight">Rows viewport height.</param>
        /// <param name="extentHeight">Total size of rows.</param>
        /// <param name="layoutVerticalOffset">Vertical offset within realized rows.</param>
        /// <param name="adjustedVerticalOffset">Vertical offset if different than layoutVerticalOffset.</param>
        /// <param name="unit">Unit defining the offset</param>
        protected virtual void OnLayoutUpdated(double viewportHeight, double extentHeight, double layoutVerticalOffset, double? adjustedVerticalOffset, LayoutUnit unit)
        {
            // Ends the UpdatingLayout phase before the panel applies the new figures.
            UpdatingLayout = false;
            var panel = Panel as AdvTabularControlPanel;
            if (panel != null)
                panel.UpdateLayout(viewportHeight, extentHeight, layoutVerticalOffset, adjustedVerticalOffset, unit);
        }

        /// <summary>
        /// availableHeightChange is the height delta from HandleSizeChanged; other callers pass 0.
        /// </summary>
        public abstract void UpdateLayout(double availableHeightChange = 0);

        protected bool UpdateLayoutPending { get; private set; }

        public PinnedRowsSeparator TopPinnedRowsSeparator { get; private set; }
        public PinnedRowsSeparator BottomPinnedRowsSeparator { get; private set; }

        /// <summary>
        /// Pinned rows are left out so they are never treated as hidden.
        /// </summary>
        public override IEnumerable<FrameworkElement> HiddenContainers
        {
            get
            {
                foreach (FrameworkElement element in base.HiddenContainers)
                {
                    var row = element as AdvRowControl;
                    if (row == null || row.Pin == RowPin.NotPinned)
                        yield return element;
                }
            }
        }
    }
}
