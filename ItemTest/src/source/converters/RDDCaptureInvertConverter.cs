using System;
using System.Globalization;

namespace ItemTest.source.converters
{
    /// <summary>
    /// Turns a reader's RDDActive flag into IsEnabled for the controls that must stay fixed while
    /// its capture runs.
    /// </summary>
    public class RDDCaptureInvertConverter : System.Windows.Data.IValueConverter
    {
        #region Value Converters

        /// <summary>
        /// Inverts the value.
        /// </summary>
        /// <param name="value">Expects a bool.</param>
        /// <param name="targetType">Not Used</param>
        /// <param name="parameter">Not Used.</param>
        /// <param name="culture">Not Used.</param>
        /// <returns>Returns the negated bool.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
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
