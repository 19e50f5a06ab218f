/*
 * A modal dialog that records one key combination for the hot key. It starts from a copy of the
 * hot key saved in SystemSettings and shows its text. Each key press replaces the modifier and key
 * on that copy and refreshes the label. OK closes with DialogResult true; Cancel, the close button
 * and Escape close with false, leaving the edited copy in the public inputHotKey field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex.Core;

namespace GaltaVex.Views
{
    /// <summary>
    /// HotKeySetting.xaml 的交互逻辑
    /// </summary>
    public partial class HotKeySetting : Window
    {
        public HotKeyModel inputHotKey = null;
        bool LastSysteminput = false;
        public HotKeySetting()
        {
            InitializeComponent();
            Initialize();
            textBlock.Text = "";
            // A copy, so the keys pressed here change the saved hot key only when the dialog is
            // confirmed.
            HotKeyModel saved = SystemSettings.Singleton.HotKeyData;
            inputHotKey = new HotKeyModel { fsModifiersStr = saved.fsModifiersStr, fsModifiers = saved.fsModifiers, vkStr = saved.vkStr, vk = saved.vk };
            textBlock.Text = inputHotKey.GetString();
        }
        private void Initialize()
        {
            this.Topmost = true;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.btn_ok.Click += Btn_ok_Click;
            this.btn_canle.Click += Btn_canle_Click;
            var workingRectangle = SystemParameters.WorkArea;
            // Centers the window in the screen work area from its Width and Height, so the taskbar
            // is left out.
            this.Left = (workingRectangle.Right - this.Width) / 2;
            this.Top = (workingRectangle.Bottom - this.Height) / 2;
        }
        private void Btn_canle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Escape reaches OnPreviewKeyDown first and is stored in inputHotKey, but the dialog
            // then closes as cancelled.
            var ishandled = e.Key == Key.Escape;
            if (ishandled) { this.DialogResult = false; this.Close(); }
        }
        // DockPanel_MouseLeftButtonDown事件
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The modifier string stays empty unless exactly one of Ctrl, Shift or Alt is held.
            // For example, Ctrl+Shift+A matches no branch, so only A is stored.
            string astring = "";
            // WPF reports Key.System while Alt is held, and the real key is then in SystemKey.
            if (e.Key != Key.System)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    astring = "{FS:VK_CONTROL}{VAL:VK_{?}}";
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    astring = "{FS:VK_SHIFT}{VAL:VK_{?}}";
                // A lone modifier press is skipped, so holding Ctrl does not overwrite the stored
                // hot key before the main key arrives.
                if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)
                {
                    inputHotKey.SetFsModifiers(astring);
                    inputHotKey.SetVk(e.Key);
                    textBlock.Text = inputHotKey.GetString();
                }
            }
            else
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt)
                    astring = "{FS:VK_MENU}{VAL:VK_{?}}";
                if (e.SystemKey != Key.LeftAlt && e.SystemKey != Key.RightAlt)
                {
                    inputHotKey.SetFsModifiers(astring);
                    inputHotKey.SetVk(e.SystemKey);
                    textBlock.Text = inputHotKey.GetString();
                }
            }
            // The event is not marked handled, so the keys still reach the dialog's controls.
            base.OnPreviewKeyDown(e);
        }
    }
}
