/*
 * Edits one member's nickname inside a group. The constructor looks the group up in the client
 * cache and shows that member's current nickname. OK passes the trimmed new text to
 * ClientOutter.UpdateMemberNickname, logs any exception from that call and closes the dialog
 * either way.
 */
namespace GaltaVex.Views {
    using ESBasic.Loggers;
    using Newtonsoft.Json;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class EditGroupNickName : Window {
        // 状态数据缓存区
        private string groupID;
        private string destID;

        public EditGroupNickName(string _destID, string _groupID) {
            InitializeComponent();

            this.groupID = _groupID;
            this.destID = _destID;
            EvteMex.OrayGroup myGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.groupID, false);
            string backupNickname = myGroup.NickNameDicationary[this.destID];
            // A null or empty cached nickname shows the placeholder label instead.
            tb_oldName.Text = string.IsNullOrEmpty(backupNickname) ? "群名片" : backupNickname;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e) {
            string newName = null;

            newName = this.tb_newName.Text.Trim();
            try {
                // The text is sent as it is, with no check for empty or unchanged input.
                App.ResourceCenter.ClientOutter.UpdateMemberNickname(groupID, destID, newName);
            }
            catch (Exception ee) {
                GlobalResourceManager.Logger.Log(ee, "编辑群名片出错！", ErrorLevel.Standard);
            }

            this.Close();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            this.Close();
        }
    }
}
