/*
 * WPF user control code-behind that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace GaltaVex.Controls
{
    /// <summary>
    /// NDiskBox.xaml 的交互逻辑
    /// </summary>
    public partial class NDiskBox : UserControl
    {
        #region 构造

        public NDiskBox()
        {
            // Builds the control's child elements from its XAML markup.
            this.InitializeComponent();
            
        }
        #endregion



    }

}
