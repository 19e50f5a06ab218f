/*
 * Shows the details of one group blacklist entry in a draggable window and lets the current user
 * open the manager for it or lift the ban. The constructor stores the entry, hides organisation
 * fields when that option is off, and reveals the remove button only to the group's creator or an
 * administrator. Initialize then fills the text fields from the cached user and group. Removal
 * first checks that the member is still blacklisted, then sends a delete request and closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex;
using GaltaVex.Models;
using TalkBase;

namespace GaltaVex.Views
{
    /// <summary>
    /// UserInfo4GroupBlack.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfo4GroupBlack : Window
    {
        /// <summary>
        /// The entry this window shows; every displayed value and both actions are taken from it.
        /// </summary>
        private OrayGroupBlacklist orayGroupBlacklist;
        private bool exist;

        #region ... 构造 ...


        public UserInfo4GroupBlack(OrayGroupBlacklist _orayGroupBlacklist)
        {
            try
            {
                // Must run first, because the panels and buttons used below are created here.
                InitializeComponent();

                this.orayGroupBlacklist = _orayGroupBlacklist;

                string myID = App.MainWindow.MyID;

                if (!CommonOptions.InitialOptions.OrgEnabled)
                {
                    orgPanel.Visibility = Visibility.Collapsed;
                    positionPanel.Visibility = Visibility.Collapsed;
                }

                // The group may be missing from the cache; then the remove button keeps its markup
                // visibility.
                OrayGroup orayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.orayGroupBlacklist.GroupID, false);

                if(orayGroup != null)
                {
                    bool groupAdmin = orayGroup.GetAdministratorIDList().Contains(myID);
                    bool masterflag = orayGroup.CreatorID == myID;

                    bool admin = groupAdmin || masterflag;

                    if (admin)
                    {
                        removeGroupBlack.Visibility = Visibility.Visible;
                    }
                }

                // Runs after the permission check and inside the same try, so its errors are
                // logged and shown as a tooltip too.
                Initialize();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "发生未知错误。", ESBasic.Loggers.ErrorLevel.Serious);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }


        private void Initialize()
        {
            ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(this.orayGroupBlacklist.MemberID);

            // The wrapper is used as DataContext, so bindings in the markup read from it, as do
            // the ID and name fields.
            ZaltaVexPlus zaltaVexPlus = new ZaltaVexPlus(zaltaVex);

            this.DataContext = zaltaVexPlus;
            
            this.iD.Text = zaltaVexPlus.ID;
            
            this.name.Text = zaltaVexPlus.Name;

            string groupInfo = string.Empty;
            OrayGroup orayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.orayGroupBlacklist.GroupID, false);

            if (orayGroup != null)
            {
                groupInfo = "(" + orayGroup.Name + ")";
            }

            // For group ID "G1" named "Dev" this shows "G1(Dev)"; if the group is not cached it
            // shows just "G1".
            this.group.Text = this.orayGroupBlacklist.GroupID + groupInfo;
            
            this.operation.Text = this.orayGroupBlacklist.OperatorID;
            // 24-hour timestamp with seconds, e.g. "2023-05-07 14:03:09".
            this.datetime.Text = this.orayGroupBlacklist.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            this.reason.Text = this.orayGroupBlacklist.Reason;
        }
        #endregion

        /// <summary>
        /// 鼠标事件
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by this grid while the left button is held down.
            this.DragMove();
        }

        private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 在用户控件上点击，关闭工作面板
        /// </summary>
        private void Button_PreviewMouseUp_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Modal, so this window waits until the manager dialog closes.
            new GroupBlackManager(this.orayGroupBlacklist).ShowDialog();
        }

        #region ... 解除黑名单 ...
        /// <summary>
        /// 解除黑名单
        /// </summary>
        private void RemoveGroupBlack_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The group list reports -1 when the member is no longer blacklisted, and then no
                // request is sent.
                int index = App.MainWindow.groupListBox.IsBlackList4TheGroup(this.orayGroupBlacklist.GroupID, this.orayGroupBlacklist.MemberID);

                if (index == -1)
                {                     
                    CommonHelper.ShowToolTip("该用户已不是该群的黑名单！");
                    return;
                }


              // Only the request is sent here. The tooltip does not confirm removal, and the
              // window closes at once. If the call throws, the error is only logged and the window
              // stays open.
              App.ResourceCenter.ClientOutter.DeleteGroupBlacklist(this.orayGroupBlacklist.AutoID);
              CommonHelper.ShowToolTip("解除黑名单请求已发送！");
              this.Close();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "解除黑名单出错！", ESBasic.Loggers.ErrorLevel.Serious);
            }
        }
        #endregion
    }
}
