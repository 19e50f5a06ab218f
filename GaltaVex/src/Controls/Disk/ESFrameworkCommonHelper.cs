/*
 * Shows modal notice dialogs with a fixed title: one with only an OK button, and one yes/no
 * confirmation that is skipped unless a config flag is on.
 */
using System.Windows;
using GaltaVex.Views;

namespace GaltaVex.Controls.Disk
{
    /// <summary>
    /// ESF框架帮助类
    /// </summary>
    public static class ESFrameworkCommonHelper
    {
        /// <summary>
        /// 提示
        /// </summary>
        public static void ShowToolTip(string str)
        {
            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("温馨提示", str, ButtonEnum.Ok);
            // Blocks until the user closes the dialog.
            messageBoxWindow.ShowDialog();
        }

        /// <summary>
        /// 继续拨号提示
        /// </summary>
        public static bool ShowTip(string str)
        {
            // With the flag off, no dialog appears and true is returned, so callers proceed as if
            // confirmed.
            if (EvteMex.Config.ShowDialingTip)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("温馨提示", str, ButtonEnum.YesNo);
                messageBoxWindow.ShowDialog();
                // Any result other than Yes gives false.
                return messageBoxWindow.ButtonResult == ButtonResult.Yes;
            }
            else
                return true;

        }
    }
}
