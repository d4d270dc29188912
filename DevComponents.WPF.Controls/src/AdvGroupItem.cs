using System.Collections.Specialized;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// A control used to implement the grouping of items.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class AdvGroupItem : ContentControl, IItemsHost
	{
		/// <summary>
		/// Initializes static members of the <see cref="AdvGroupItem"/> class.
		/// </summary>
		static AdvGroupItem()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (AdvGroupItem),
			                                                          new FrameworkPropertyMetadata(
			                                                          	typeof (AdvGroupItem)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvGroupItem"/> class.
		/// </summary>
		public AdvGroupItem()
		{
			//Initialize the Items. Create the Items collection now, so that
			//user can bind to it before Containers are generated.
			((INotifyCollectionChanged) Items).CollectionChanged +=
				HandleItemsChanged;
		}

		/// <summary>
		/// Gets the parent group item.
		/// </summary>
		/// <value>The parent group item.</value>
		public AdvGroupItem ParentGroup { get; internal set; }

		/// <summary>
		/// Gets the parent table control.
		/// </summary>
		/// <value>The parent table.</value>
		public AdvTabularControl ParentTable { get; internal set; }

		/// <summary>
		/// Gets or sets the collection view group wrapper.
		/// </summary>
		/// <value>The group.</value>
		public CollectionViewGroupWrapper Group
		{
			// The group is the DataContext itself, so anything that replaces the DataContext also
			// replaces the group this property returns.
			get { return (CollectionViewGroupWrapper) DataContext; }
			internal set
			{
				// Reassigning the same wrapper is skipped, so the source collection is not reset
				// and the item containers are not regenerated.
				if (DataContext != value)
				{
					// The source is attached before DataContext is set, so bindings that fire on
					// the DataContext change already see the new items and flags. A null value
					// throws here, before any state has changed.
					Items.SetSourceCollection(value.Group.Items);

					HasItems = Items.HasItems;
					// Only a group that is not at the bottom level can hold sub-groups, so this is
					// known before any item is generated.
					HasSubGroups = !value.Group.IsBottomLevel;

					// The DataContext is set last, so HasItems and HasSubGroups are already
					// updated when bindings re-evaluate.
					DataContext = value;
				}
			}
		}

		/// <summary>
		/// Returns 0 until a template with a HeaderPresenter part has been applied, and also when
		/// the template has no such part. It reads the desired size, so the value only reflects the
		/// last measure pass.
		/// </summary>
		internal double HeaderHeight
		{
			get
			{
				if (_HeaderPresenter != null)
					return _HeaderPresenter.DesiredSize.Height;
				return 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is virtualizing.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is virtualizing; otherwise, <c>false</c>.
		/// </value>
		public bool IsVirtualizing
		{
			// ParentTable is set only internally; reading this property before that assignment
			// throws.
			get { return ParentTable.IsVirtualizing; }
		}

		/// <summary>
		/// Returns true if the specified item is (or is eligible to be) its own container.
		/// </summary>
		/// <param name="item">The specified item.</param>
		/// <returns></returns>
		public bool IsItemItsOwnContainer(object item)
		{
			// Container decisions go to the owning table, so rows inside groups use the same
			// container types as ungrouped rows.
			return ((IItemsHost) ParentTable).IsItemItsOwnContainer(item);
		}

		/// <summary>
		/// Returns a new instance of the appropriate container.
		/// </summary>
		/// <param name="item">The item tro create a container for.</param>
		/// <returns>The container created.</returns>
		public FrameworkElement GetContainerForItem(object item)
		{
			return ((IItemsHost) ParentTable).GetContainerForItem(item);
		}

		/// <summary>
		/// Prepares the specified container to display the specified item.
		/// </summary>
		/// <param name="container">The container to prepare.</param>
		/// <param name="item">The item to display in the container.</param>
		public void PrepareContainer(FrameworkElement container, object item)
		{
			// A nested group gets its level and parent from this group, so Level counts nesting
			// depth: a group under a root group (Level 0) gets Level 1, and one under that gets
			// Level 2.
			var groupItem = container as AdvGroupItem;
			if (groupItem != null)
			{
				// The level is set before the table prepares the container, so the table's
				// preparation already sees the new nesting depth.
				groupItem.Level = Level + 1;
				groupItem.ParentGroup = this;
			}
			((IItemsHost) ParentTable).PrepareContainer(container, item);
		}

		/// <summary>
		/// Clears the specified container that was used to display the specifed item.
		/// </summary>
		/// <param name="container">The container to clear.</param>
		public void ClearContainer(FrameworkElement container)
		{
			((IItemsHost) ParentTable).ClearContainer(container);
		}

		/// <summary>
		/// Gets the item container manager.
		/// </summary>
		/// <value></value>
		/// <returns>The container manager.</returns>
		public ItemContainerManager ItemContainerManager
		{
			get
			{
				if (_ItemContainerManager == null)
				{
					// Created lazily and cached, so every caller shares one manager for this
					// group.
					_ItemContainerManager = new GroupItemContainerManager(this);
				}
				return _ItemContainerManager;
			}
		}

		/// <summary>
		/// Gets or sets the items host.
		/// </summary>
		/// <value></value>
		public Panel ItemsHost { get; private set; }

		/// <summary>
		/// Gets the items collection.
		/// </summary>
		/// <value></value>
		public ItemsCollection Items
		{
			get
			{
				if (_Items == null)
				{
					// Created on first access; the constructor touches Items, so the collection
					// always exists before any container is generated.
					_Items = new ItemsCollection(this);
				}
				return _Items;
			}
		}

		#region internal implementation

		private ItemContainerManager _ItemContainerManager;
		private ItemsCollection _Items;

		#endregion internal implementation

		#region public events

		/// <summary>
		/// Occurs when IsExpanded property is changed.
		/// </summary>
		public event RoutedEventHandler IsExpandedChanged
		{
			add { AddHandler(IsExpandedChangedEvent, value); }
			remove { RemoveHandler(IsExpandedChangedEvent, value); }
		}

		/// <summary>
		/// The event bubbles, so an ancestor such as the table can handle expand and collapse for
		/// every nested group in one place.
		/// </summary>
		public static readonly RoutedEvent IsExpandedChangedEvent =
			EventManager.RegisterRoutedEvent("IsExpandedChanged", RoutingStrategy.Bubble,
											 typeof (RoutedEventHandler), typeof (AdvGroupItem));

		#endregion public events

		#region public properties

		public static readonly DependencyProperty AlternationCountProperty =
			DependencyProperty.Register("AlternationCount", typeof (int),
						typeof (AdvGroupItem),
						new UIPropertyMetadata(0));

		/// <summary>
		/// Gets or sets the alternation count.
		/// </summary>
		/// <value>The alternation count.</value>
		public int AlternationCount
		{
			get { return (int) GetValue(AlternationCountProperty); }
			// SetCurrentValue keeps any existing binding or style setter on the property;
			// ItemsIndentation uses SetValue and replaces them.
			set { SetCurrentValue(AlternationCountProperty, value); }
		}

		public static readonly DependencyProperty AlternationIndexProperty =
			DependencyProperty.Register("AlternationIndex", typeof (int),
						typeof (AdvGroupItem),
						new UIPropertyMetadata(0));

		/// <summary>
		/// Gets or sets the alternation index.
		/// </summary>
		/// <value>The alternation index.</value>
		public int AlternationIndex
		{
			get { return (int) GetValue(AlternationIndexProperty); }
			set { SetCurrentValue(AlternationIndexProperty, value); }
		}

		public static readonly DependencyProperty CanUserCollapseProperty =
			DependencyProperty.Register("CanUserCollapse", typeof (bool),
			                            typeof (AdvGroupItem),
			                            new UIPropertyMetadata(false));

		/// <summary>
		/// Gets or sets whether user can collapse the group.
		/// </summary>
		public bool CanUserCollapse
		{
			get { return (bool) GetValue(CanUserCollapseProperty); }
			set { SetCurrentValue(CanUserCollapseProperty, value); }
		}

		private static readonly DependencyPropertyKey HasItemsPropertyKey =
			DependencyProperty.RegisterReadOnly("HasItems", typeof (bool),
			                                    typeof (AdvGroupItem),
			                                    new UIPropertyMetadata(false));

		public static readonly DependencyProperty HasItemsProperty =
			HasItemsPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets whether the group has items.
		/// </summary>
		public bool HasItems
		{
			get { return (bool) GetValue(HasItemsProperty); }
			// HasItems and HasSubGroups are read-only to callers; only the Group setter and the
			// item-change handler update them.
			private set { SetValue(HasItemsPropertyKey, value); }
		}

		private static readonly DependencyPropertyKey HasSubGroupsPropertyKey =
			DependencyProperty.RegisterReadOnly("HasSubGroups", typeof (bool),
			                                    typeof (AdvGroupItem),
			                                    new UIPropertyMetadata(false));

		public static readonly DependencyProperty HasSubGroupsProperty =
			HasSubGroupsPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets whether the group has sub-groups.
		/// </summary>
		public bool HasSubGroups
		{
			get { return (bool) GetValue(HasSubGroupsProperty); }
			private set { SetValue(HasSubGroupsPropertyKey, value); }
		}

		public static readonly DependencyProperty HideIfEmptyProperty =
			DependencyProperty.Register("HideIfEmpty", typeof (bool),
			                            typeof (AdvGroupItem),
			                            new UIPropertyMetadata(false));

		/// <summary>
		/// Gets or sets whether the group will be hidden if it has no items in it.
		/// </summary>
		public bool HideIfEmpty
		{
			get { return (bool) GetValue(HideIfEmptyProperty); }
			set { SetCurrentValue(HideIfEmptyProperty, value); }
		}

		/// <summary>
		/// Groups start expanded. The changed callback runs only when the value actually changes.
		/// </summary>
		public static readonly DependencyProperty IsExpandedProperty =
			DependencyProperty.Register("IsExpanded", typeof (bool),
			                            typeof (AdvGroupItem),
			                            new UIPropertyMetadata(true,
			                                                   (s, e) =>
			                                                   ((AdvGroupItem) s).
			                                                   	OnIsExpandedChanged()));

		/// <summary>
		/// Gets or sets a value indicating whether this instance is expanded.
		/// </summary>
		/// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
		public bool IsExpanded
		{
			get { return (bool) GetValue(IsExpandedProperty); }
			set { SetCurrentValue(IsExpandedProperty, value); }
		}

		public static readonly DependencyProperty IsExpandedToggleButtonStyleProperty =
			DependencyProperty.Register("IsExpandedToggleButtonStyle", typeof (Style), typeof (AdvGroupItem),
										new UIPropertyMetadata(null));

		/// <summary>
		/// Gets or sets the style of the IsExpandedToggleButton.
		/// </summary>
		/// <value>The style of the IsExpandedToggleButton.</value>
		public Style IsExpandedToggleButtonStyle
		{
			get { return (Style) GetValue(IsExpandedToggleButtonStyleProperty); }
			set { SetCurrentValue(IsExpandedToggleButtonStyleProperty, value); }
		}

		public static readonly DependencyProperty ItemsIndentationProperty =
			DependencyProperty.Register("ItemsIndentation", typeof (double),
			                            typeof (AdvGroupItem),
			                            new PropertyMetadata(0.0));

		/// <summary>
		/// Gets or sets the items inderntation.
		/// </summary>
		public double ItemsIndentation
		{
			get { return (double) GetValue(ItemsIndentationProperty); }
			set { SetValue(ItemsIndentationProperty, value); }
		}

		private static readonly DependencyPropertyKey LevelPropertyKey =
			DependencyProperty.RegisterReadOnly("Level", typeof (int), typeof (AdvGroupItem),
		                                        new UIPropertyMetadata(0));

		public static readonly DependencyProperty LevelProperty =
			LevelPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the level of the group, GroupItem at root level has Level 0.
		/// </summary>
		public int Level
		{
			get { return (int) GetValue(LevelProperty); }
			internal set { SetValue(LevelPropertyKey, value); }
		}

		#endregion public properties

		#region private methods

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Both template parts are optional; a missing part leaves the field null.
			_HeaderPresenter = GetTemplateChild("HeaderPresenter") as ContentPresenter;

			ItemsHost = GetTemplateChild("ItemsHost") as Panel;
		}

		/// <summary>
		/// Called when IsExpanded property is changed.
		/// </summary>
		protected virtual void OnIsExpandedChanged()
		{
			var args = new RoutedEventArgs(IsExpandedChangedEvent, this);
			RaiseEvent(args);
		}

		private void HandleItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			HasItems = Items.HasItems;
			// This assumes sub-groups and leaf items are never mixed, so only the first item
			// decides. An empty collection means no sub-groups.
			HasSubGroups = Items.Count > 0 && Items[0] is CollectionViewGroup;
		}
		#endregion private methods

		#region private variables

		private ContentPresenter _HeaderPresenter;

		#endregion private variables
	}
}
