/*
 * Shows one chat picture in a draggable window where the user can zoom with the wheel, pan by
 * dragging, save the picture as PNG and step to the earlier or later picture of the same
 * conversation. Zooming and panning both edit the "MyTransformGroup" resource, whose first child
 * is a scale and whose second is a translation. The down, move and up handlers share drag state
 * through mouseDown and mouseXY. For navigation, currentRecord is the anchor: SetImagePath stores
 * the record, refreshes the arrow states and loads the file. The navigation methods reload the
 * picture records, keep the displayable ones in time order and pick the neighbour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ESFramework.Boost;
using TalkBase;

namespace GaltaVex.Views
{
    public partial class PictureWindow
    {
        /// <summary>
        /// Set on the first successful image load, so ShowMostTop sizes the window only once and
        /// later pictures keep the user's window size.
        /// </summary>
        bool isInitialize;

        /// <summary>
        /// True between left button down and up on the image, and gates panning in IMG1_MouseMove.
        /// </summary>
        bool mouseDown;
        /// <summary>
        /// Last pointer position relative to the image control, advanced after each pan step so
        /// every move applies only the new offset.
        /// </summary>
        private Point mouseXY;
        private readonly IUnit unit;
        internal IUnit Unit => unit;

        /// <summary>
        /// Record of the picture on screen, which prev/next navigation searches for by GUID.
        /// </summary>
        private ChatMessageRecord currentRecord;

        public PictureWindow(IUnit unit)
        {
            InitializeComponent();

            this.unit = unit;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_WindowMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗口最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // The tooltip text doubles as the state flag: when it still reads Maximize, the window
            // is currently normal.
            if (maxWindow.ToolTip.ToString() == Lang.Maximize)
            {
                this.BorderThickness = new Thickness(0);
                maxWindow.ToolTip = Lang.Restore;
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.BorderThickness = new Thickness(20);
                maxWindow.ToolTip = Lang.Maximize;
                this.WindowState = WindowState.Normal;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region 图片相关的方法

        #region 鼠标滚动显示图片

        /// <summary>
        /// 当鼠标滚动显示图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMG1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ContentControl img = sender as ContentControl;
            if (img == null)
            {
                return;
            }

            Point point = e.GetPosition(img);
            //获取要缩放的控件的Transform对象
            TransformGroup group = IMG.FindResource("MyTransformGroup") as TransformGroup;
            // A typical wheel notch of ±120 becomes a scale change of ±0.12.
            double delta = e.Delta * 0.001;
            DowheelZoom(group, point, delta);
        }


        /// <summary>
        /// 缩放图片
        /// </summary>
        /// <param name="group"></param>
        /// <param name="point"></param>
        /// <param name="delta"></param>
        private void DowheelZoom(TransformGroup group, Point point, double delta)
        {
            // Maps the pointer back into unscaled image coordinates so the point under the cursor
            // can be kept fixed; e.g. pointer (100,50) at scale 1 and no offset gives (100,50),
            // scale 1.12 then gives translation (-12,-6).
            var abspoint = group.Inverse.Transform(point); //转换成相对于图片的点的位置
            ScaleTransform transform = group.Children[0] as ScaleTransform;
            // Rejects a step that would take the scale below 0.1; only ScaleX is checked because
            // both axes always change together.
            if (transform.ScaleX + delta < 0.1)
            {
                return;
            }
            transform.ScaleX += delta;
            transform.ScaleY += delta;
            TranslateTransform translateTransform = group.Children[1] as TranslateTransform;
            // Since screen = image × scale + translation, this solves for the translation that
            // puts abspoint back under the pointer.
            translateTransform.X = -1 * (abspoint.X * transform.ScaleX - point.X);//缩放对 X轴坐标的影响
            translateTransform.Y = -1 * (abspoint.Y * transform.ScaleY - point.Y);//缩放对 Y轴坐标的影响
        }
        #endregion

        private void IMG1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var img = sender as ContentControl;
            if (img == null)
            {
                return;
            }

            // Capturing keeps move and up events coming to the image even if the pointer leaves it
            // mid-drag.
            img.CaptureMouse();
            mouseDown = true;
            //记录下鼠标点击时相对于控件的位置
            mouseXY = e.GetPosition(img);
        }

        private void IMG1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContentControl img = sender as ContentControl;
            if (img == null)
            {
                return;
            }

            img.ReleaseMouseCapture();
            mouseDown = false;
        }

        private void BackFrame_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            double x = p.X;
            // The left and right quarters of the window width act as hover zones for the arrows;
            // at width 800, x below 200 shows before and x above 600 shows after.
            double dis = this.Width / 4;
            double x2 = this.Width - dis;

            bool b1 = (x < dis);
            if (b1)
            {
                before.Visibility = Visibility.Visible;
                return;
            }

            bool b2 = x > x2;
            if (b2)
            {
                after.Visibility = Visibility.Visible;
                return;
            }

            before.Visibility = Visibility.Collapsed;
            after.Visibility = Visibility.Collapsed;
        }

        private void BackFrame_MouseLeave(object sender, MouseEventArgs e)
        {
            before.Visibility = Visibility.Collapsed;
            after.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 鼠标移动的时候 控制图片位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IMG1_MouseMove(object sender, MouseEventArgs e)
        {
            ContentControl img = sender as ContentControl;
            if (img == null)
            {
                return;
            }

            //当鼠标按下的时候才进行移动
            if (mouseDown)
            {
                Domousemove(img, e);
            }
        }

        private void Domousemove(ContentControl img, MouseEventArgs e)
        {
            // Guards against a missed button-up, such as a release outside the window, leaving
            // mouseDown set.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            //获取要移动的控件Transform
            TransformGroup group = IMG.FindResource("MyTransformGroup") as TransformGroup;
            TranslateTransform translateTransform = group.Children[1] as TranslateTransform;
            Point mouseXY2 = e.GetPosition(img);

            // Adds the pointer movement to the translation; moving from (10,10) to (15,12) shifts
            // the picture by (5,2).
            translateTransform.X -= (mouseXY.X - mouseXY2.X);
            translateTransform.Y -= (mouseXY.Y - mouseXY2.Y);
            mouseXY = mouseXY2;
        }

        /// <summary>
        /// Expects IMG1.Source to be set; SetImagePath calls this right after assigning it.
        /// </summary>
        public void ShowMostTop()
        {
            ImageSource temp = IMG1.Source;
            double width = temp.Width;
            double height = temp.Height;
            var rect = SystemParameters.WorkArea;

            // Picture size plus a 40 by 80 margin, held at least 410 by 440 and at most 80% of the
            // work area; the maximum is applied last, so it wins on small screens. For example, a
            // 2000-wide picture on a 1920-wide work area gives 1536.
            double Width = width + 40;
            if (Width < 410d)
            {
                Width = 410;
            }
            if (Width > 0.8 * rect.Width)
            {
                Width = 0.8 * rect.Width;
            }

            double Height = height + 80;
            if (Height < 440d)
            {
                Height = 440;
            }
            if (Height > 0.8 * rect.Height)
            {
                Height = 0.8 * rect.Height;
            }

            this.Width = (int)Width;
            this.Height = (int)Height;
        }

        #endregion


        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavePic_Click(object sender, RoutedEventArgs e)
        {
            // Saving uses the Windows Forms dialog; the default name carries a timestamp.
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.FileName = Lang.PhotoName + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png"; //文件的默认名称
            dialog.Filter = Lang.PictureFilter;
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Always encodes PNG whatever filter the user picks, and FileMode.Create overwrites an
            // existing file.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)this.IMG1.Source));

            using (var filestream = new FileStream(dialog.FileName, FileMode.Create))
                encoder.Save(filestream);
        }

        internal void SetImagePath(string path, ChatMessageRecord record)
        {
            // The record and arrow states are updated before the file check, so navigation still
            // works when the file is missing and only the tip is shown, with the previous image
            // left in place.
            SetTip(false);
            this.currentRecord = record;
            SetSwitchBtn_State();

            if (!File.Exists(path))
            {
                SetTip(true);
                return;
            }

            IMG1.Source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));

            if (!isInitialize)
            {
                isInitialize = true;
                ShowMostTop();
            }
        }

        internal void SetTip(bool showErrorPath)
        {
            tip.Visibility = showErrorPath.GetVisibility();
        }


        /// <summary>
        /// 切换至 前一张或下一张
        /// </summary>
        /// <param name="isSwitch">如果不切换  则只初始化当前消息</param>
        internal void GetRecentPicPath(bool isSwitch, bool relativeEarly)
        {
            // A true isSwitch always moves to a neighbour; with false it moves only when the
            // current record is no longer displayable.
            var messages = GetAllPicRecord();
            var record = messages.Find(x => x.GUID == currentRecord.GUID);

            if (isSwitch || !record.NeedDisplay)
            {
                SetImage4RecentRecord(messages, relativeEarly);
            }
        }

        private List<ChatMessageRecord> GetAllPicRecord()
        {
            ChatRecordPage chatRecord;

            // 1 selects picture messages, as the comment says.
            long msgType = 1L; //图片

            if (this.Unit.IsUser)
            {
                // A page size of int.MaxValue at page 0 puts every picture record of the
                // conversation into one page.
                chatRecord = App.ResourceCenter.LocalChatRecordPersister.GetChatRecordPage4Type(msgType, App.ResourceCenter.CurrentUserID, this.Unit.ID, int.MaxValue, 0);
            }
            else
            {
                chatRecord = App.ResourceCenter.LocalChatRecordPersister.GetGroupChatRecordPage4Type(msgType, this.Unit.ID, int.MaxValue, 0);
            }

            // Copied into a new list so callers can filter and reorder it freely.
            var result = new List<ChatMessageRecord>(chatRecord.Content);
            return result;
        }


        private List<ChatMessageRecord> GetNeedDisplayRecord(List<ChatMessageRecord> chatMessages)
        {
            List<ChatMessageRecord> messages = chatMessages.FindAll(
                x => x.NeedDisplay);

            // Swapping in the list's own instance lets later IndexOf calls find currentRecord in
            // this list.
            var l = messages.Find(x => x.GUID == currentRecord.GUID);
            if (l != null)
            {
                currentRecord = l;
            }
            else
            {
                // A non-displayable current picture is still inserted so there is a position to
                // step away from.
                messages.Add(currentRecord); //把当前图片加入列表
            }

            // Ascending by time, so index order runs from earliest to latest.
            messages = messages.OrderBy(r => DateTime.Parse(r.OccureTime.ToString())).ToList(); //将消息按时间排序

            return messages;
        }

        /// <summary>
        /// 获得最近一次的消息
        /// </summary>
        private void SetImage4RecentRecord(List<ChatMessageRecord> chatMessages, bool relativeEarly)
        {
            List<ChatMessageRecord> messages = GetNeedDisplayRecord(chatMessages);

            if (!relativeEarly)
            {
                // Reversing makes index - 1 point to the later picture, so the same neighbour rule
                // below serves both directions.
                messages.Reverse();
            }

            // The list holds only the current picture and it cannot be shown, so there is nothing
            // to switch to and the window closes on the UI thread.
            if ((messages.Count == 1) && (!currentRecord.NeedDisplay))
            {
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(
                            () =>
                            {
                                this.Close();
                            }));

                return;
            }

            var pre = messages.IndexOf(currentRecord);
            // Takes the previous element in the chosen order, or the next one when the current
            // picture is first; in [A,B,C], stepping earlier from B gives A, and from A gives B.
            int currIndex = pre > 0 ? (pre - 1) : (pre + 1);
            ChatMessageRecord record = messages[currIndex];
            string path = record.SourceFileUrl;
            if (!File.Exists(path))
            {
                // Falls back to the thumbnail; if that is missing too, SetImagePath shows the tip.
                path = record.ThumbnailUrl;
            }

            this.SetImagePath(path, record);
        }

        private void Before_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Focusable serves as the enabled flag that SetSwitchBtn_State maintains.
            if (before.Focusable)
            {
                this.GetRecentPicPath(true, true);
            }
        }

        private void After_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (after.Focusable)
            {
                this.GetRecentPicPath(true, false);
            }
        }

        /// <summary>
        /// 设置图片切换按钮可用和不可用状态
        /// </summary>
        internal void SetSwitchBtn_State()
        {
            // This may also replace currentRecord with the matching instance from the fresh list.
            var chatMessages = GetNeedDisplayRecord(GetAllPicRecord());
            var pre = chatMessages.IndexOf(currentRecord);

            // In ascending order, before is enabled unless the picture is first and after unless
            // it is last; with 3 pictures and the current at index 2, only before is enabled.
            before.Focusable = (pre > 0);
            after.Focusable = (pre < chatMessages.Count - 1);
        }
    }
}
