/*
 * Inverts a Visibility binding value: Visible becomes Collapsed, and any other value, including
 * Hidden, becomes Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GaltaVex.BackManagement
{
    public class VisibleToReverse : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool flag = true;
            // The value is unboxed as Visibility, so the binding source must supply that type.
            flag = (Visibility)value == Visibility.Visible;

            if (flag)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Converting back returns null, so this converter only serves one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
