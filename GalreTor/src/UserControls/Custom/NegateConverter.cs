    /*
     * Inverts a bool in both directions for WPF bindings, e.g. true becomes false.
     */
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    
    namespace GalreTor.UserControls.Custom
    {
        public class NegateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is bool)
                {
                    return !((bool)value);
                }
                // A value that isn't a bool, null included, is returned unchanged rather than
                // converted.
                return value;
            }
    
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is bool)
                {
                    return !((bool)value);
                }
                return value;
            }
        }
    }
