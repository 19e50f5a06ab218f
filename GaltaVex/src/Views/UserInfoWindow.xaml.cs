/*
 * Shows a profile window for one user, looked up by id in the client cache and wrapped in a
 * ZaltaVexPlus that feeds the text fields and the DataContext. The remark text block serves two
 * roles: for a friend it edits the comment name, and for anyone else it starts a friend request.
 * SetRemarkBtn picks the role, and btn_remark_MouseDown tells the roles apart by the tooltip
 * string. Other handlers forward the user, jump to a chat room, drag the window or close it.
 * Closing removes the user's id from the main window's infoManager.
 */
using EvteMex;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using TalkBase;

using Ui = System.Windows.Controls;
using GaltaVex.Models;
using System.Diagnostics.Eventing.Reader;
using GaltaVex.Controls;

namespace GaltaVex.Views
{
    /// <summary>
    /// UserInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoWindow : Window
    {
       
        /// <summary>
        /// The model for the shown user. Handlers read its ID, and a successful rename replaces it
        /// with a model rebuilt from the cache.
        /// </summary>
        ZaltaVexPlus zaltaVexPlus;
        Boolean exist;

        /// <summary>
        /// Any exception during setup is logged and shown as a tooltip instead of reaching the
        /// caller, so the window may be only partly filled.
        /// </summary>
        public UserInfoWindow(string userid)
        {
            try
            {
                InitializeComponent();

                // The organization and position panels are hidden unless the org option is
                // enabled.
                if (!CommonOptions.InitialOptions.OrgEnabled)
                {
                    this.orgPanel.Visibility = Visibility.Collapsed;
                    this.positionPanel.Visibility = Visibility.Collapsed;
                }
                this.Initialize(userid);
            }
            catch (Exception err)
            {
                GlobalResourceManager.Logger.Log(err, "UserInfoWindow构造函数出错", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(err.Message);
            }
        }

        private void Initialize(string userid)
        {
            var user = App.ResourceCenter.ClientGlobalCache.GetUser(userid);
            zaltaVexPlus = new Models.ZaltaVexPlus(user);
          
            txb_ID.Text = zaltaVexPlus.ID;
            // SetRemarkBtn reads zaltaVexPlus.ID, so it has to run after the model is created on
            // the line above.
            SetRemarkBtn(zaltaVexPlus.CommentName);
            position.Text = zaltaVexPlus.Position;
            signature.Text = zaltaVexPlus.Signature;

            // Button_Click casts this DataContext to TalkBase.UserBase and does nothing if the
            // cast yields null.
            DataContext = zaltaVexPlus;

            exist = App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(zaltaVexPlus.ID);

            txb_name.Text = zaltaVexPlus.Name;
            lb_OrgFullName.Text = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(zaltaVexPlus.OrgID);
            phoneTextBlock.Text = zaltaVexPlus.Phone;

            var area = SystemParameters.WorkArea;//取得工作区大小去除任务栏
            // The window is centred inside the work area. For example, a work area whose right
            // edge is 1920 and a window width of 400 give Left = 760.
            this.Left = (area.Right-this.Width) / 2; //调整窗口位置，显示再在屏幕中间
            this.Top = (area.Bottom - this.Height) / 2; 

            // The placeholders are applied only after the model values have been copied, so they
            // replace empty values alone.
            bool empty = string.IsNullOrEmpty(phoneTextBlock.Text);
            if (empty)
            {            
                phoneTextBlock.Text = "----";
            }

            bool empty1 = string.IsNullOrEmpty(signature.Text);
            if (empty1)
            {
                signature.Text = "hello！";
            }        
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The id is removed only if it is present.
            bool flag = App.MainWindow.infoManager.Contains(this.zaltaVexPlus.ID);
            if (flag)
            {
                App.MainWindow.infoManager.Remove(this.zaltaVexPlus.ID);            
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// The text starts as the comment name, or a placeholder when there is none. For a
        /// non-friend, both text and tooltip become the request label, and that tooltip string is
        /// what switches btn_remark_MouseDown into request mode. For a friend, the text is blue
        /// without a comment and black with one.
        /// </summary>
        private void SetRemarkBtn(string comment)
        {
            var btn = btn_remark; 
            btn.Text = string.IsNullOrEmpty(comment) ? "添加备注名" : comment;

            // 根据是否是好友设置按钮的文字和提示
            var exist = App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(zaltaVexPlus.ID);
            if (false == exist)
            {
                btn.Text = "发送请求说明";
                btn.ToolTip = "发送请求说明";
                btn.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Blue);
            }
            else
            {
                btn.Foreground = new System.Windows.Media.SolidColorBrush(string.IsNullOrEmpty(comment) ? Colors.Blue : Colors.Black);
                btn.ToolTip = "添加备注命名";
            }
            GlobalResourceManager.Logger.LogWithTime(this.btn_remark.ToolTip.ToString());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var user = this.DataContext as TalkBase.UserBase;
            if (null == user)
            {
                return;
            }
            ForwardWindow fare = new ForwardWindow(user.ID, true);
            fare.ShowDialog();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless area to move the window.
            this.DragMove();
        }

        private void btn_remark_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //备注功能
            var btn = (TextBlock)sender;

            // This literal has to match the one set in SetRemarkBtn, or the request branch is
            // never reached.
            if (btn.ToolTip.ToString() != "发送请求说明")
            {
                var win = new EditCommentNameWindow(zaltaVexPlus.DisplayName);
                var ret = win.ShowDialog();
                // A null or false dialog result counts as a cancel, and nothing changes.
                if (ret.GetValueOrDefault())
                {
                    App.ResourceCenter.ClientOutter.ChangeUnitCommentName(zaltaVexPlus.ID, win.NewName);

                    // After the rename is sent, the user is read again from the cache so the model
                    // carries the updated names.
                    var user = App.ResourceCenter.ClientGlobalCache.GetUser(zaltaVexPlus.ID);

                    zaltaVexPlus = new ZaltaVexPlus(user);

                    btn_remark.Text = win.NewName;
                    SetRemarkBtn(win.NewName);
                }
                return;
            }

            // 检查是否非好友
            var exist = App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(zaltaVexPlus.ID);
            if (exist == false)
            {
                CommonBusinessMethod.AddFriend(zaltaVexPlus.ID);
            }
            else
            {
                CommonHelper.ShowToolTip("对方已是您的好友");
                this.btn_remark.Text = zaltaVexPlus.CommentName;
                this.btn_remark.ToolTip = "添加备注命名";
            }
        }

        private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The button inherits the window's DataContext, which Initialize sets to the
            // ZaltaVexPlus.
            var item = (e.Source as FrameworkElement).DataContext as ZaltaVexPlus;
            // If either friend-list check fails, the handler returns and the window stays open.
            if (!App.MainWindow.friendListBox.IfPrivateChat(item.ID))
            {
                return;
            }
            if (!App.MainWindow.friendListBox.PubVersionChatDeal(item.ID))
            {
                return;
            }
            // The window closes only after the jump to the chat room.
            FormRoomManager.JumpChatRoom(item);
            this.Close();
        }

        private void Button_PreviewMouseUp_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
