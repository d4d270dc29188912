using System;
using System.Windows.Data;

namespace ObleTor.Clients.Windows.Ui.Windows.UserActions
{
    /// <summary>
    ///   Value converter to handle the password enable state if password creation is diabled, the
    ///   first value is a bool which is the given checkbox state, the second is a bool
    ///   which is true if create passwords is enabled. the result is the given password expiry
    ///   checkbox state if create password in general is set, else false which means 'unchecked'
    /// </summary>
    public class PasswordExpiresAfterEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// The usage-limit box is enabled only when both boxes are checked. values[0] is
        /// passwordExpiresAfter and values[1] is createPassword.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // While a binding is not yet set its value is unset, which counts as unchecked.
            var isChecked = values[0] is bool && (bool) values[0];
            var isEnabled = values[1] is bool && (bool) values[1];

            return isChecked && isEnabled;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // This converter is used one way only.
            throw new NotSupportedException();
        }
    }
}
