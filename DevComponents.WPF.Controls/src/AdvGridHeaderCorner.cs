using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Represents the corner of the grid header that selects all columns when checked.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class AdvGridHeaderCorner : ToggleButton
	{
		private AdvGrid _Grid;

		/// <summary>
		/// Initializes static members of the <see cref="AdvGridHeaderCorner"/> class.
		/// </summary>
		static AdvGridHeaderCorner()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridHeaderCorner),
				new FrameworkPropertyMetadata(typeof(AdvGridHeaderCorner)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvGridHeaderCorner"/> class.
		/// </summary>
		public AdvGridHeaderCorner()
		{
			// Handles DragDelta bubbling up from a Thumb in the template, so dragging the corner
			// resizes the row-header width.
			AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleThumbDragDelta));
		}

		/// <summary>
		/// Gets whether the ToggleButton is in All selection state.
		/// </summary>
		public bool AllSelected { get; private set; }

		/// <summary>
		/// Identifies the <see cref="CanClick"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CanClickProperty =
			DependencyProperty.Register("CanClick", typeof(bool),
				typeof(AdvGridHeaderCorner), new UIPropertyMetadata(false));
		/// <summary>
		/// Gets or sets whether control can be clicked.
		/// </summary>
		public bool CanClick
		{
			get { return (bool)GetValue(CanClickProperty); }
			set { SetCurrentValue(CanClickProperty, value); }
		}

		#region private functions

		private void HandleThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			if (e.HorizontalChange != 0)
			{
				// A manual drag turns off automatic row-header sizing so that the grid does not
				// overwrite the width the user chose.
				_Grid.AutoSetRowHeaderWidth = false;
				// The width is clamped at MinWidth, so dragging to the left can never shrink it
				// below that.
				Width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange);
			}
		}

		/// <summary>
		/// Called when a template is applied to this element.
		/// </summary>
		/// <value></value>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The grid is found through the visual tree, so it is null until this control is
			// templated inside an AdvGrid.
			_Grid = this.GetVisualParent<AdvGrid>();
		}

		/// <summary>
		/// Raised when System.Windows.Controls.Primitives.ToggleButton.IsChecked becomes true.
		/// </summary>
		/// <param name="e">The event data reported to the delegate handler.</param>
		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);
			// Without a grid or its columns, checking only toggles the visual state and
			// AllSelected stays false.
			if (e.Handled || _Grid == null || _Grid.ColumnDefinitions == null)
				return;

			_Grid.SelectAll();
			AllSelected = true;
			// The grid's selection is watched only while everything is selected, so any later
			// selection change clears the check.
			_Grid.SelectionChanged += HandleGridSelectionChanged;
		}

		/// <summary>
		/// Raised when System.Windows.Controls.Primitives.ToggleButton.IsChecked becomes false.
		/// </summary>
		/// <param name="e">The event data reported to the delegate handler.</param>
		protected override void OnUnchecked(RoutedEventArgs e)
		{
			base.OnUnchecked(e);
			// Columns are only cleared when this button selected all of them; an uncheck caused by
			// the grid's own selection change has already reset AllSelected.
			if (AllSelected)
			{
				foreach (ColumnDefinition column in _Grid.ColumnDefinitions)
				{
					if (column.IsSelectable)
						column.IsSelected = false;
				}
				AllSelected = false;
				_Grid.SelectionChanged -= HandleGridSelectionChanged;
			}
		}

		private void HandleGridSelectionChanged(object sender, RoutedEventArgs e)
		{
			// The handler is removed and AllSelected is reset before IsChecked is set, so the
			// resulting OnUnchecked does not clear the user's new selection.
			_Grid.SelectionChanged -= HandleGridSelectionChanged;
			AllSelected = false;
			IsChecked = false;
		}
		#endregion
	}
}
