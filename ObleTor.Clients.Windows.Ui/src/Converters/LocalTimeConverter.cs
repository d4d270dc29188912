using System;
using System.Windows.Data;

namespace ObleTor.Clients.Windows.Ui.Converters
{
    /// <summary>
    /// Converts a time to local time.
    /// </summary>
    internal class LocalTimeConverter : IValueConverter
    {
        /// <summary>
        /// Converts the date time to local time.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var dateTime = value as DateTime?;
                if (!dateTime.HasValue)
                    return null;
                // Treats an uninitialised DateTime (DateTime.MinValue) as no time, so the field
                // shows empty.
                if (dateTime.Value.Ticks == 0)
                    return null;
                var dateTimeLocal = (DateTime)System.Convert.ChangeType(value, typeof(DateTime));
                // ToLocalTime treats an Unspecified kind as UTC and returns a Local kind
                // unchanged.
                return dateTimeLocal.ToLocalTime();
            }
            catch (InvalidCastException)
            {
                // Leaves the target unchanged instead of throwing into the binding engine.
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
