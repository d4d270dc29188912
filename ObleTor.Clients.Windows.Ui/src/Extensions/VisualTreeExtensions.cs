using System;
using System.Windows;
using System.Windows.Media;

namespace ObleTor.Clients.Windows.Ui.Extensions
{
	public static class VisualTreeExtensions
	{
		/// <summary>
		/// The nearest ancestor of the type in the visual tree, or null.
		/// </summary>
		public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			var current = element == null ? null : VisualTreeHelper.GetParent(element);
			while (current != null && !(current is T))
				current = VisualTreeHelper.GetParent(current);
			return (T)current;
		}

		/// <summary>
		/// The first descendant of the type that matches, searching depth first, or null.
		/// </summary>
		public static T GetFirstDescendent<T>(this DependencyObject element, Func<T, bool> match) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				var child = VisualTreeHelper.GetChild(element, i);
				var typed = child as T;
				if (typed != null && match(typed))
					return typed;
				var found = GetFirstDescendent(child, match);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
