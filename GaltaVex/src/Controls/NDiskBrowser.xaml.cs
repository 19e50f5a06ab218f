/*
 * WPF user control code-behind with no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace GaltaVex.Controls
{
    /// <summary>
    /// NDiskBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class NDiskBrowser : UserControl
    {
        #region 构造--------------------------------
        public NDiskBrowser()
        {
            // Creates the XAML-declared child elements when the control is constructed.
            this.InitializeComponent();
          
        }
        #endregion

    }

}
