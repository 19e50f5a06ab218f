using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using EvteMex;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views
{
    /// <summary>
    /// 收到的群视频邀请：加入时打开群视频窗体，拒绝时告知邀请者。
    /// </summary>
    public partial class GroupVideoCallWindow : Window
    {
        private ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        private string videoGroupID;
        private ZaltaVex requestor;
        private List<string> memberIDList;
        private bool answered = false;

        public GroupVideoCallWindow(ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> rc, string videoGroupID, string groupName, ZaltaVex requestor, List<string> memberIDList)
        {
            this.InitializeComponent();
            this.resourceCenter = rc;
            this.videoGroupID = videoGroupID;
            this.requestor = requestor;
            this.memberIDList = memberIDList;
            this.txtDisplayName.Text = requestor.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(requestor);
            this.txtAlertMess.Text = string.Format("邀请您加入群视频：{0}", groupName);
        }

        private void comfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            this.answered = true;
            // 带白板的会议ID以“.GV”结尾，与发起方（GroupChatBox）打开同一种窗体。
            Window form;
            if (this.videoGroupID.EndsWith(".GV"))
            {
                form = MainWindow.ChatFormController.GetCustomizeGroupVideoChatForm(this.videoGroupID, this.memberIDList);
            }
            else
            {
                form = MainWindow.ChatFormController.GetGroupVideoChatForm(this.videoGroupID);
            }
            form.Show();
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // 未加入就关闭即为拒绝，邀请者的群视频窗体据此显示谁拒绝了邀请。
            if (!this.answered)
            {
                this.answered = true;
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.requestor.ID, CommunicateMediaType.ASK_GV_FORM, CommunicateType.Reject, this.videoGroupID);
            }
        }
    }
}
