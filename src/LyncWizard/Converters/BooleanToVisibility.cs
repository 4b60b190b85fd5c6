using System;
using System.Windows;
using System.Windows.Data;

namespace LyncWizard.Converters
{
    /// <summary>
    /// Converter to convert a boolean value to a visibility value.
    /// </summary>
    /// <remarks><c>true</c> is <see cref="Visibility.Visible"/> while <c>false</c> is <see cref="Visibility.Collapsed"/>.</remarks>
    public class BooleanToVisibility : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool values such as strings "True" and "False" or numbers are converted; null
            // becomes false, so the element is collapsed. An unconvertible value throws.
            if (!(value is bool))
                value = System.Convert.ToBoolean(value);

            return ConvertValue((bool)value);
        }

        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <returns></returns>
        protected virtual Visibility ConvertValue(bool value)
        {
            return ConvertCollapsed(value);
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotImplementedException();
        }

        //Static method to generate new WPF behavion. Now collapsed is used instead of hidden
        internal static Visibility ConvertCollapsed(bool isVisible)
        {
            if (!isVisible)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Converter to convert a boolean value to a visibility value (inverse).
    /// </summary>
    /// <remarks><c>false</c> is <see cref="Visibility.Visible"/> while <c>true</c> is <see cref="Visibility.Collapsed"/>.</remarks>
    public class NotBooleanToVisibility : BooleanToVisibility
    {
        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <returns></returns>
        protected override Visibility ConvertValue(bool value)
        {
            return ConvertCollapsed(!value);
        }
    }
}
