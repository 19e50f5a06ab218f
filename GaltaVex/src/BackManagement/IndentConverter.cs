/*
 * Computes a left margin for a TreeViewItem from its nesting depth by walking up the visual tree
 * until the TreeView is reached, adding 10 units for each TreeViewItem ancestor passed on the way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace GaltaVex.BackManagement
{
    public class IndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double offset = 10;
            double indent = 0;
            UIElement element = value as TreeViewItem;

            bool inherit = false;

            // Example: an item nested inside two TreeViewItems gets Thickness(20,0,0,0), and a
            // top-level item gets zero, because the starting item itself is never counted.
            while (true)
            {
                inherit = element.GetType() != typeof(TreeView);
                if (!inherit) break;

                element = VisualTreeHelper.GetParent(element) as UIElement;

                inherit = element.GetType() == typeof(TreeViewItem);
                if (inherit) indent += offset;
            }

          object val = new Thickness(indent, 0, 0, 0);
          return val;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
