using System;
using System.Windows.Media.Imaging;

namespace ObleTor.Clients.Windows.Ui.Helpers
{
	public static class ResourceHelper
	{
		/// <summary>
		/// An image of the program's Images folder by name (without ".png").
		/// </summary>
		public static BitmapImage LoadResourceImage(string name)
		{
			return new BitmapImage(new Uri("pack://application:,,,/ObleTor;component/Images/" + name + ".png"));
		}
	}
}
