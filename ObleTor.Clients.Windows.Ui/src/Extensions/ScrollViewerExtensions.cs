/*
 * Animates horizontal scrolling with a DispatcherTimer that ticks every 15 ms at render priority.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObleTor.Clients.Windows.Ui.Extensions
{
	public static class ScrollViewerExtensions
	{
		private static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(250);

		/// <summary>
		/// Scrolls to the right end in small steps over a quarter of a second.
		/// </summary>
		public static void AnimateScrollToRightEnd(this ScrollViewer scrollViewer)
		{
			var start = scrollViewer.HorizontalOffset;
			var started = DateTime.UtcNow;
			var timer = new DispatcherTimer(DispatcherPriority.Render, scrollViewer.Dispatcher) { Interval = TimeSpan.FromMilliseconds(15) };
			timer.Tick += (sender, e) =>
			{
				// Progress runs from 0 to 1 over 250 ms: at 125 ms, with a start of 100 and a
				// ScrollableWidth of 500, the offset is 300. The target is read on each tick, so
				// it follows content that grows.
				var fraction = Math.Min(1, (DateTime.UtcNow - started).TotalMilliseconds / Duration.TotalMilliseconds);
				scrollViewer.ScrollToHorizontalOffset(start + (scrollViewer.ScrollableWidth - start) * fraction);
				if (fraction >= 1)
					timer.Stop();
			};
			timer.Start();
		}
	}
}
