/*
 * Shows one step of a guide as a sized card with a label and a text. The next button raises
 * nextHintEvent so outside code can move on, and the close button closes the window hosting the
 * card.
 */
namespace GaltaVex.Controls.GuidePage
{
    using System.Windows;
    using System.Windows.Controls;


    /// <summary>
    /// Interaction logic for HintBox.xaml
    /// </summary>
    public partial class HintBox : UserControl
    {
        public HintBox(string xh, string content, int width = 640, int height = 480)
        {
            InitializeComponent();
            this.tb_xh.Text = xh;
            this.tb_nr.Text = content;
            this.Width = width;
            this.Height = height;
        }


        public delegate void NextHintDelegate();
        public event NextHintDelegate nextHintEvent;

        private void btn_next_Click(object sender, RoutedEventArgs e)
        {
            if (this.nextHintEvent != null)
            {
                this.nextHintEvent();
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow gives null when the control is not placed in a window, and then closing is
            // skipped.
            Window win = System.Windows.Window.GetWindow(this);
            if (win != null)
            {
                win.Close();
            }
        }
    }
}
