using System;
using System.Globalization;
using System.Linq;

namespace ItemTest
{
    /// <summary>
    /// Formats a timer value for display by prefixing "Time: " to its ToString text.
    /// </summary>
    internal class TimerValueConverter : System.Windows.Data.IValueConverter
    {
        #region Value Converters

        /// <summary>
        /// Converts the value from a <see cref="DateTime"/> to string.
        /// </summary>
        /// <param name="value">Expects a <see cref="DateTime"/> to reformat.</param>
        /// <param name="targetType">Not Used</param>
        /// <param name="parameter">Not Used.</param>
        /// <param name="culture">Not Used.</param>
        /// <returns>Returns string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Value must not be null. Any type works, because only ToString is called.
            return "Time: " + value.ToString();
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">Not Used</param>
        /// <param name="targetType">Not Used</param>
        /// <param name="parameter">Not Used</param>
        /// <param name="culture">Not Used</param>
        /// <returns>Void</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }

        #endregion //Value Converters
    }
}
