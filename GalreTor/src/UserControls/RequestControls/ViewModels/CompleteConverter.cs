/*
 * Converts a completion flag to the text shown in a binding and back again.
 */
using System;
using System.Windows.Data;

namespace GalreTor.UserControls.RequestControls.ViewModels
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class CompleteConverter : IValueConverter
    {
        /// <summary>
        /// value must be a boxed bool; null or any other type makes the cast throw. true gives
        /// "Complete" and false gives "Active".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isComplete = (bool)value;
            if (isComplete) return "Complete";
            else return "Active";
        }

        /// <summary>
        /// Only the exact, case-sensitive string "Complete" gives true. "Active", null or any other
        /// text gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string complete = (string)value;
            if (complete == "Complete") return true;
            else return false;
        }
    }
}
