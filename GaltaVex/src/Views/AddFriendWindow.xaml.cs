using System;
using System.Collections.Generic;
using System.Windows;
using EvteMex;
using GaltaVex.Controls;
using TalkBase.Client;

namespace GaltaVex.Views
{
    /// <summary>
    /// AddFriendWindow.xaml 的交互逻辑：向某用户发送加好友申请（附言、放入的分组）。
    /// 申请发出后 DialogResult 为 true。
    /// </summary>
    public partial class AddFriendWindow : Window
    {
        private string accepterID;

        public AddFriendWindow(string unitID)
        {
            this.InitializeComponent();
            this.accepterID = unitID;
            this.userName.Text = string.Format("{0}（{1}）", App.ResourceCenter.ClientGlobalCache.GetUserName(unitID), unitID);
            List<string> catalogs = App.ResourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalogList();
            if (catalogs.Count == 0)
            {
                catalogs.Add(DefineConst.UnGroupedCatalogName);
            }
            this.catalogBox.ItemsSource = catalogs;
            this.catalogBox.SelectedIndex = 0;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RequestAddFriendResult result = App.ResourceCenter.ClientOutter.RequestAddFriend(this.accepterID, this.commentBox.Text.Trim(), this.catalogBox.SelectedItem.ToString());
                if (result == RequestAddFriendResult.Succeed)
                {
                    this.DialogResult = true;
                    this.Close();
                    return;
                }
                if (result == RequestAddFriendResult.IsFriend)
                {
                    CommonHelper.ShowToolTip("对方已经是你的好友");
                }
                else if (result == RequestAddFriendResult.InHisBlackList)
                {
                    CommonHelper.ShowToolTip("对方拒绝添加你为好友");
                }
                else
                {
                    CommonHelper.ShowToolTip("该用户不存在");
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "AddFriendWindow.Btn_ok_Click", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
