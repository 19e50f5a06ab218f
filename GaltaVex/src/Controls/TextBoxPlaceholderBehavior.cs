using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 附加属性：TextBox 为空时显示提示文字（PersonBackManage 的搜索框）。
    /// </summary>
    public static class TextBoxPlaceholderBehavior
    {
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.RegisterAttached("PlaceholderText", typeof(string), typeof(TextBoxPlaceholderBehavior), new PropertyMetadata(null, OnPlaceholderTextChanged));

        public static string GetPlaceholderText(DependencyObject obj)
        {
            return (string)obj.GetValue(PlaceholderTextProperty);
        }

        public static void SetPlaceholderText(DependencyObject obj, string value)
        {
            obj.SetValue(PlaceholderTextProperty, value);
        }

        private static void OnPlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            if (textBox == null)
            {
                return;
            }
            textBox.TextChanged -= TextBox_TextChanged;
            textBox.TextChanged += TextBox_TextChanged;
            Update(textBox);
        }

        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Update((TextBox)sender);
        }

        //文本为空时以提示文字作背景，否则清除
        private static void Update(TextBox textBox)
        {
            if (string.IsNullOrEmpty(textBox.Text))
            {
                TextBlock hint = new TextBlock { Text = GetPlaceholderText(textBox), Foreground = Brushes.Gray, Margin = new Thickness(3, 0, 0, 0) };
                textBox.Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else
            {
                textBox.ClearValue(Control.BackgroundProperty);
            }
        }
    }
}
