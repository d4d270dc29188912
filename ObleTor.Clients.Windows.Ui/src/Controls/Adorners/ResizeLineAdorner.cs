/*
 * Draws a draggable strip at the right edge of the adorned element and turns a left-button drag on
 * it into new Width values. A press records where the pointer sits relative to the edge and
 * captures the mouse, so moves and the release still arrive once the pointer leaves the strip.
 * Each move sets Width from the pointer plus that offset. The release clears the offset, releases
 * capture and raises ElementResized with the final width.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ObleTor.Clients.Windows.Ui.Controls.Adorners
{
	public class ElementResizedEventArgs : EventArgs
	{
		public ElementResizedEventArgs(FrameworkElement element, double width)
		{
			Element = element;
			Width = width;
		}

		public FrameworkElement Element { get; private set; }
		public double Width { get; private set; }
	}

	/// <summary>
	/// A line on the right edge of an element that can be dragged to resize it; the new width is
	/// reported when the drag ends.
	/// </summary>
	public class ResizeLineAdorner : Adorner
	{
		private const double LineWidth = 4;
		private double? dragOffset;

		public ResizeLineAdorner(UIElement adornedElement) : base(adornedElement)
		{
			Cursor = Cursors.SizeWE;
		}

		public event EventHandler<ElementResizedEventArgs> ElementResized;

		private FrameworkElement Element
		{
			get { return (FrameworkElement)AdornedElement; }
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var size = AdornedElement.RenderSize;
			// The transparent fill makes the strip hit-testable, so the adorner gets mouse events
			// across the whole strip and not just on the 1-pixel line.
			drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(size.Width - LineWidth, 0, LineWidth, size.Height));
			drawingContext.DrawLine(new Pen(Brushes.LightGray, 1), new Point(size.Width - 0.5, 0), new Point(size.Width - 0.5, size.Height));
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Keeps the edge where it was grabbed: a width of 200 pressed at x 198 gives offset 2,
			// and a move to x 250 then sets Width to 252.
			dragOffset = Element.ActualWidth - e.GetPosition(Element).X;
			CaptureMouse();
			e.Handled = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (dragOffset == null)
				return;
			Element.Width = Math.Max(Element.MinWidth, e.GetPosition(Element).X + dragOffset.Value);
			InvalidateVisual();
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (dragOffset == null)
				return;
			dragOffset = null;
			ReleaseMouseCapture();
			ElementResized?.Invoke(this, new ElementResizedEventArgs(Element, Element.Width));
			e.Handled = true;
		}
	}
}
