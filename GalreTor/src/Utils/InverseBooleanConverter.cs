/*
 * One-way WPF binding converter that negates a boolean, for example to enable a control while a
 * flag is false.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace GalreTor.Utils
{
    /// <summary>
    /// Инвертирует булевое свойство
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only bool targets are accepted, and a value that is not a bool fails the cast below.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so any binding that uses this converter must stay
            // one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
