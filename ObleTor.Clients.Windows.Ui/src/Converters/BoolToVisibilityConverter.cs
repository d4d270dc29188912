using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ObleTor.Clients.Windows.Ui.Converters
{
	/// <summary>
	/// True and false to the visibilities given.
	/// </summary>
	public class BoolToVisibilityConverter : IValueConverter
	{
		public Visibility TrueValue { get; set; }
		public Visibility FalseValue { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? TrueValue : FalseValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Equals(value, TrueValue);
		}
	}

	/// <summary>
	/// Stretch an image only when it is larger than the room it has.
	/// </summary>
	public class ImageStretchConverter : IValueConverter
	{
		public double MaxWidth { get; set; }
		public double MaxHeight { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var image = value as System.Windows.Media.ImageSource;
			if (image == null)
				return System.Windows.Media.Stretch.None;
			return image.Width > MaxWidth || image.Height > MaxHeight ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.None;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// A metadata value as text: dates in local time, lists joined, the rest as they print.
	/// </summary>
	public class MetadataConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is DateTime)
				return ((DateTime)value).ToLocalTime().ToString(culture);
			var list = value as System.Collections.IEnumerable;
			if (list != null && !(value is string))
				return string.Join(", ", System.Linq.Enumerable.Cast<object>(list));
			return value == null ? "" : value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// The children a node shows in the left menu: those of a group (ShowsChildrenInMenu), and
	/// none for any other node.
	/// </summary>
	public class MenuChildrenConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var node = value as ObleTor.Clients.Windows.Util.Api.INode;
			return node != null && node.ShowsChildrenInMenu ? node.Children : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
