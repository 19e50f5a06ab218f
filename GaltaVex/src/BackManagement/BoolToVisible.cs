/*
 * Converts a bool binding value to a WPF Visibility: true gives Visible and false gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GaltaVex.BackManagement
{
    public class BoolToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool flag = true;
            // The value is unboxed directly, so the binding source must supply a bool; the initial
            // true is always overwritten.
            flag = (bool)value;
           
            if (flag)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Converting back returns null rather than a bool, so two-way bindings get no usable value
        /// from it.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
