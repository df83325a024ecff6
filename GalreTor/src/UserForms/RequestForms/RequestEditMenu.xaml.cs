/*
 * WPF value converter that flips a boolean in both directions, so true becomes false and false
 * becomes true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


using DaltaNia.Data;
using DaltaNia.Model;

using GalreTor.UserForms.RequestForms;
using GalreTor.UserControls.RequestControls;

using GalreTor.UserForms;
using System.Windows.Markup;


namespace GalreTor.UserForms.RequestForms
{
    public class NegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a bool, null included, is returned unchanged.
            if (value is bool)
                return !(bool)value;
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negating again undoes Convert, so a two-way binding round-trips to the original
            // value.
            if (value is bool)
                return !(bool)value;
            else
                return value;
        }
    }
}
