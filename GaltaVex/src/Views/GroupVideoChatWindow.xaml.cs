/*
 * Hosts a group video chat in a WPF window. The constructor builds a view model with one entry
 * carrying a fixed caption, and shares it through both DataContext and PageDataContext. Button
 * handlers minimize or close the window, and pressing the left button on the border drags it.
 * Callbacks from the group video logic either retitle the window with the name of a user who
 * rejected the invitation or close it when the call is answered on another device. Member names
 * are found by converting the member ID to a user ID and looking that up in the client cache.
 */
using LibVLCSharp.Shared;
using OMCS.Passive;
using EvteMex;
using GaltaVex.Controller;
using GaltaVex.Helpers;
using GaltaVex.Models;

namespace GaltaVex.Views;

using TalkBase;
using GaltaVex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OMCS.Boost.MultiChat;

/// <summary>
/// 显示群聊视频窗体
/// </summary>
public partial class GroupVideoChatWindow : Window,IGroupVideoForm,IMemberNameGetter
{
    private GaltaVex.ViewModels.GroupVideoViewModel pageDataContext;

    public GroupVideoViewModel PageDataContext
    {
        get { return pageDataContext; }
        set { pageDataContext = value; }
    }

    /// <summary>
    /// 构建群聊视频窗体
    /// </summary>
    public GroupVideoChatWindow()
    {
        this.InitializeComponent();
        // Runs after InitializeComponent, so the XAML elements already exist when DataContext is
        // assigned.
        DataBind();
    }

    /// <summary>
    /// 为窗体绑定数据对象
    /// </summary>
    private void DataBind()
    {
        GaltaVex.ViewModels.GroupVideoViewModel viewModel = new GaltaVex.ViewModels.GroupVideoViewModel();
        viewModel.GroupVideoList=new ESBasic.ObjectManagement.ObservableObject<Models.GroupVideoModel>();
        GroupVideoModel model = new GroupVideoModel();
        model.Name="群聊视频";
        viewModel.GroupVideoList.Add(model);
        // The same instance goes to PageDataContext and DataContext, so edits made through the
        // property reach the bindings.
        PageDataContext=viewModel;
        this.DataContext=viewModel;
    }

    private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    private void SVSoundButton_Click(object sender, RoutedEventArgs e)
    {

    }

    private void SVShutdownButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Button_WindowMin_Click(object sender, RoutedEventArgs e)
    {
        this.WindowState=System.Windows.WindowState.Minimized;
    }

    private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// IGroupVideoForm.OnRejectJoinReceived
    /// </summary>
    /// <param name="rejecterID"></param>
    public void OnRejectJoinReceived(string rejecterID)
    {
        // Replaces the whole title rather than appending to it.
        this.Title = App.ResourceCenter.ClientGlobalCache.GetUserName(rejecterID)+"拒绝了您的邀请！";
    }

    public void OnGroupVideoAnswerOnOtherDevice()
    {
        this.Close();
    }

    #region IMemberNameGetter

    public string GetMemberName(string memberID)
    {
        // The member ID is first converted to a user ID, and the cache lookup uses that result.
        return App.ResourceCenter.ClientGlobalCache.GetUserName(EvteMex.CommonHelper.GetUserID4OMCS(memberID));
    }

    #endregion

    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        bool chk = (e.LeftButton == MouseButtonState.Pressed);
        // WPF's DragMove throws InvalidOperationException unless the left button is down, so the
        // method returns early without it.
        if (!chk)
        {
            return;
        }
        this.DragMove();
    }
}
