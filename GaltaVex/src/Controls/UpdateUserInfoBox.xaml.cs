/*
 * Lets the current user edit their profile: name, signature, position, phone and head image. The
 * constructor copies the cached current user from the app's resource center, and Initialize fills
 * the fields from it. The head image is tracked by two fields: headImageIndex picks a built-in
 * image, and selfPhoto marks a custom photo. The cycle, upload and photo-capture handlers change
 * those two fields. Confirm_Click sends only what differs from the cached user, then refreshes the
 * avatar on the main window.
 */
using EvteMex;
using GaltaVex.Helpers;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;

namespace GaltaVex.Controls
{
    /// <summary>
    /// UpdateUserInfoBox.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateUserInfoBox : UserControl
    {
        /// <summary>
        /// The new instance is replaced in the constructor by the resource center's cached current
        /// user.
        /// </summary>
        private ZaltaVex currentUser = new ZaltaVex();
        private TalkBase.Client.ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        private GaltaVex.Views.MainWindow parentWindow;
        private string orgID = "";
        /// <summary>
        /// When true, Confirm_Click turns headImageIndex into -1 and uploads the displayed image
        /// bytes.
        /// </summary>
        private bool selfPhoto = false;//确认是用户自己上传了头像，确定的时候要上传头像到服务器        
        /// <summary>
        /// Index into GlobalResourceManager.HeadImages; it keeps the last built-in choice even
        /// while a custom photo is shown.
        /// </summary>
        private int headImageIndex = 0;//当前头像的索引

        /// <summary>
        /// 修改用户个人信息框构造函数 
        /// </summary>
        public UpdateUserInfoBox()
        {
            // These assignments must come before Initialize, which reads both resourceCenter and
            // currentUser.
            resourceCenter = App.ResourceCenter;
            this.parentWindow = App.MainWindow;
            this.currentUser = resourceCenter.ClientGlobalCache.CurrentUser;
            InitializeComponent();
            this.Initialize();
            this.DataContext = new GaltaVex.Models.ZaltaVexPlus(currentUser);
            this.phoneTextBlock.Text = currentUser.Phone;
            // The organization and position panels are shown or hidden together, driven by the
            // single OrgEnabled option.
            this.org_StackPanel.Visibility = this.position_StackPanel.Visibility = ExtenseMethod.GetVisibility(CommonOptions.InitialOptions.OrgEnabled);
            // With no phone bound, a placeholder resource text is shown in blue with no tooltip;
            // phoneTextBlock_PreviewMouseDown compares the text against the same resource to tell
            // whether a phone is bound.
            if (string.IsNullOrEmpty(currentUser.Phone.Trim()))
            {
                this.phoneTextBlock.Text = (string)CommonHelper.GetResName(37822);
                this.phoneTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Blue);
                this.phoneTextBlock.ToolTip = null;
            }
        }

        /// <summary>
        /// 显示用户信息
        /// </summary>
        internal void Initialize()
        {
            orgID = (string)currentUser.OrgID;
            lb_OrgFullName.Text = resourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(orgID);
            this.txb_ID.Text = currentUser.UserID;
            txb_Name.Text = currentUser.Name;
            this.txb_Signature.Text = currentUser.Signature;
            txb_Position.Text = currentUser.Position;
            // A negative HeadImageIndex means the user has a custom photo, so headImageIndex stays
            // 0. For example, a stored -1 gives headImageIndex 0 with selfPhoto true, and the
            // first cycle click shows built-in image 1.
            bool gotOrg = resourceCenter.ClientGlobalCache.CurrentUser.HeadImageIndex >= 0;
            if (gotOrg)
            {
                this.headImageIndex = resourceCenter.ClientGlobalCache.CurrentUser.HeadImageIndex;
            }
            else
            {
                selfPhoto = true;
            }
            this.headImg.ImageSource = GlobalResourceManager.GetHeadImage(resourceCenter.ClientGlobalCache.CurrentUser);
        }

        /// <summary>
        /// 更新头像
        /// </summary>
        private void UpdateHeadImageIndex(object sender, RoutedEventArgs e)
        {           
            // Steps to the next built-in image and wraps around, so with 10 images index 9 goes to
            // 0; clearing selfPhoto makes Confirm_Click send this index instead of photo bytes.
            this.headImageIndex = (this.headImageIndex + 1) % GlobalResourceManager.HeadImages.Length;
            headImg.ImageSource = ExtenseMethod.GetImageSource((System.Drawing.Image)GlobalResourceManager.HeadImages[headImageIndex], GaltaVex.Properties.Resources.AddVideoFirend);
            selfPhoto = false;//沒有用戶自己上传头像为自己的头像
        }

        /// <summary>
        /// 上传照片
        /// </summary>
        private void UploadPhotoBtn_Click(object sender, RoutedEventArgs e)
        {
            GaltaVex.Views.HeadImageWindow win = new GaltaVex.Views.HeadImageWindow(false);
            bool? aa = win.ShowDialog();
            // Only an accepted dialog replaces the displayed image; cancelling keeps the previous
            // image and selfPhoto value.
            if (aa == true)
            {
                int imgWidth = win.CurrentImage.Width;
                int imgHeight = win.CurrentImage.Height;
                headImg.ImageSource = ExtenseMethod.GetImageSource(win.headBmp, (string)null);
                selfPhoto = true;
            }
        }

        /// <summary>
        /// 修改当前用户的头像
        /// </summary>
        private void TakePhotoBtn_Click(object sender, RoutedEventArgs e)
        {
            GaltaVex.Views.PhotoWindow inputText=new GaltaVex.Views.PhotoWindow();
            // The photo window is initialized before it is shown; a captured image is used only
            // when the dialog returns true.
            inputText.Initialize();
            bool? inputTextResult = inputText.ShowDialog();
            if (inputTextResult  == true)
            {
                headImg.ImageSource = ExtenseMethod.GetImageSource( inputText.CurrentImage, (string)null);
                selfPhoto = true;
            }
        }

        /// <summary>
        /// 确定
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order (organization, connection, then name), and each failure
                // shows a tooltip and returns before anything is sent.
                if (orgID == "")
                {
                    CommonHelper.ShowToolTip((string)"所属机构不能为空");
                    return;
                }
                if (!this.resourceCenter.Connected)
                {
                    CommonHelper.ShowToolTip((string)CommonHelper.GetResName(37850));
                    return;
                }
                ZaltaVex own = this.resourceCenter.ClientGlobalCache.CurrentUser;
                string signature = (string)(txb_Signature.Text as string).Trim();
                string name = ((string)(txb_Name.Text as string).Trim());
                string position = (txb_Position.Text as string).Trim();
                // Only a changed name is checked for sensitive words, so keeping the current name
                // never blocks the save.
                if (name != own.Name)
                {
                    if (App.ResourceCenter.ClientOutter.IsRegisteSensitiveWord(name))
                    {
                        CommonHelper.ShowToolTip((string)CommonHelper.GetResName(37878));
                        return;
                    }
                }
                // One call sends all four base fields, and only when at least one of them differs
                // from the cached user.
                if (signature != own.Signature || orgID != own.OrgID || name != own.Name || position != own.Position)
                {
                    resourceCenter.ClientOutter .ChangeMyBaseInfo((string)name , signature, orgID ,position);
                }
                if (selfPhoto)//上传自己头像数据
                {
                    // -1 marks a custom photo, and it is the value compared with the cached
                    // HeadImageIndex below.
                    headImageIndex = -1;
                }

                byte[] headImgData = null;
                bool headChanged = false;
                // A different index counts as a change, and bytes are attached only for a custom
                // photo. For example, cached 3 and chosen 5 sends (5, null). A matching
                // non-negative index sends nothing.
                if (headImageIndex != own.HeadImageIndex)
                {
                    headChanged = true;
                    if (headImageIndex < 0)
                    {
                        headImgData = BitmapHelper.ImageSource2Byte(headImg.ImageSource);
                    }
                }
                else if (headImageIndex < 0)
                {
                    headImgData = BitmapHelper.ImageSource2Byte(headImg.ImageSource);
                    // Compares lengths first, then each byte until the first mismatch; equal bytes
                    // mean no upload.
                    bool sameWithOwn = headImgData.Length == own.HeadImageData.Length;
                    if (sameWithOwn)
                    {
                        int index = 0;
                        while (index < headImgData.Length)
                        {
                            if (headImgData[index] != own.HeadImageData[index])
                            {
                                sameWithOwn = false;
                                break;
                            }
                            index++;
                        }
                    }
                    headChanged = !sameWithOwn;
                }
                if (headChanged)
                {
                    resourceCenter.ClientOutter.ChangeMyHeadImage(headImageIndex, headImgData);
                    //更新主界面的头像
                    GaltaVex.ViewModels.MainViewModel mainViewModel = (GaltaVex.ViewModels.MainViewModel)parentWindow.DataContext;
                    // The main window avatar is built from the same index and bytes that were just
                    // sent, so both views agree.
                    ImageSource imgBmp = GlobalResourceManager.GetHeadImageOnline(headImageIndex, headImgData);
                    mainViewModel.UserAvatar = imgBmp;
                }
                // The success tooltip is shown even when nothing differed and no request was sent.
                CommonHelper.ShowToolTip((string)CommonHelper.GetResName(15318));
            }
            catch (Exception ex)
            {
                // Any exception is shown in a tooltip with its message and also written to the
                // logger.
                CommonHelper.ShowToolTip("修改个人信息出错:" + ex.Message);
                GlobalResourceManager.Logger.Log(ex, "修改个人信息出错", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        #region 修改机构和职位

        /// <summary>
        /// 修改用户机构。
        /// </summary>
        private void lb_OrgFullName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
          
        }

        #endregion

        #region 修改用户手机号码
        /// <summary>
        /// 修改绑定的手机号
        /// </summary>
        private void phoneTextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock txtBlock = sender as TextBlock;

            GaltaVex.Views.ChangeMyPhone changMyPhone = new GaltaVex.Views.ChangeMyPhone();
            // Whether a phone is bound is inferred from the displayed text, not from the user
            // object, so the dialog opens in update or bind mode accordingly.
            bool hasPhone = this.phoneTextBlock.Text != (string)CommonHelper.GetResName(37822);//是否已经绑定了手机号码
            changMyPhone.IsUpdatePhone = hasPhone; 
            changMyPhone.Init();
            changMyPhone.ShowDialog();
            bool? okClick = changMyPhone.DialogResult;
            // GetValueOrDefault treats a null DialogResult like a cancel, leaving the display
            // unchanged.
            if (!okClick.GetValueOrDefault())
            {
                return;
            }
            this.phoneTextBlock.Text = changMyPhone.NewPhone;
            // An empty new phone puts back the placeholder text and removes the tooltip; otherwise
            // the tooltip about changing the number is set.
            if (string.IsNullOrEmpty(this.phoneTextBlock.Text.Trim()))
            {
                this.phoneTextBlock.Text = (string)CommonHelper.GetResName(37822);
                this.phoneTextBlock.ToolTip = null;
                this.phoneTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Blue);
            }
            else
            {
                this.phoneTextBlock.ToolTip = "点击此处修改绑定的手机号，与第一次登录密码无关。";
            }
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        #region 选择机构

        private void position_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
          
        }

        #endregion
    }
}
