/*
 * Shows one image message in a chat content box. The constructor reads the message ID, sender and
 * time, and looks up the speaker in the local chat record store. It then passes the image size and
 * 280 to GetBitmapMaxSize to get the drawn size and row height. Draw paints the avatar, an
 * optional name and the image on a DrawingContext, and stores the hit rectangles that the mouse
 * handlers test later, so Draw has to run before those handlers work. Context menu actions such as
 * forward, delete, recall, save, quote and copy come back through the IMivaViaContextMenuHandler
 * methods.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using TalkBase;
using System.IO;
using ESFramework.Boost.Helpers;
using GaltaVex;
using GaltaVex.Views;
using GaltaVex.Models;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    class MivaViaContentImage : IMivaViaControl   , IMivaViaContextMenuHandler
    {
        /// <summary>
        /// Vertical position set by SetOffsetY; Draw places the avatar, name and image relative to
        /// it.
        /// </summary>
        int offsetY;
        
        bool Isme;

        /// <summary>
        /// While true, OnMouseDown treats a click as an avatar click; while false it opens the
        /// context menu instead.
        /// </summary>
        internal bool isleftDown = true;//图片鼠标左键是否按下

        /// <summary>
        /// Holds the message's OccurTime; OnRecall measures the two-minute recall window from it.
        /// </summary>
        DateTime sendTime= new DateTime();


        ImageSource messageImage=null;//消息的图片

        object parent;

        System.Windows.Point headPos;

        internal Rect headRect;//头像区域范围

        System.Windows.Point rectPos;

        public Point namePos;

        /// <summary>
        /// Drawn image size, set in the constructor and in UpdateImageSource; it stays 0x0 until
        /// then.
        /// </summary>
        System.Drawing.Size maxBitmapSize = new System.Drawing.Size(0, 0);

        object head;
        object chatPanel;
        public bool disNameIf = false;
        public object sendName;
        object speakerID;
        public string chatterID { get; set; }

        /// <summary>
        /// Stored as object and cast to string at every use; the constructor replaces the empty
        /// default with senderInfo.MsgID.
        /// </summary>
        object msgID = string.Empty;

        /// <summary>
        /// Row height reported to the container; it is 24 more than the image height when the name
        /// line is shown.
        /// </summary>
        int height;

        public Rect AllSize { get; set; }


        public ImageSource MessageImage
        {
            get { return messageImage; }
        }

        public string MsgID
        {
            get { return (string)msgID; }
        }

        public int Height
        {

            get
            {

                return height;
            }
        }


        /// <summary>
        /// 图片内容构造方法
        /// </summary>
        public MivaViaContentImage(ImageSource _messageImage, IChatControl _parent, ChatInfo senderInfo, string _chatRoomID)
        {
            msgID = senderInfo.MsgID;
            // Init has to run first because it assigns parent, which the chatterID cast below
            // reads, and it resolves chatPanel from that parent.
            Init(senderInfo.IsMe, senderInfo.OccurTime, _parent, _messageImage);

            head =senderInfo.HeadImg;

            sendName = senderInfo.DisplayName;

            // The speaker comes from the persisted record, not from senderInfo, and drives the
            // name, avatar and click-to-jump lookups.
            speakerID = ((TalkBase.ChatMessageRecord)App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID)).SpeakerID;

            //是否显示人名 
            disNameIf = senderInfo.SenderShowType == SenderShowType.HeadAndName;

            // Taken from the parent box's ChatPanel chat unit; OnDeleteMsg passes it to the delete
            // window.
            chatterID = (string)((GaltaVex.Controls.ChatPanel)((GaltaVex.Controls.ChatContentBox)parent).ChatPanel).ChatUnit.ID;

            maxBitmapSize = GaltaVex.Helpers.BitmapHelper.GetBitmapMaxSize(new System.Drawing.Size((int)_messageImage.Width, (int)_messageImage.Height), 280);

            // Example: a drawn size of 200x150 gives a height of 174 with the name shown, or 150
            // without it.
            if (disNameIf)
            {
                height = maxBitmapSize.Height + 24;//加上间距 40-16
            }
            else
            {
                height = maxBitmapSize.Height;
            }
        }

        /// <summary>
        /// 转发图片消息
        /// </summary>
        public void OnForwarding()
        {
              ForwardWindow f = new ForwardWindow((string)msgID);
           
              f.Show_Topmost();
            
        }
        /// <summary>
        /// 删除图片消息
        /// </summary>

        public void OnDeleteMsg()
        {

            DeleteMsgWindow d = new DeleteMsgWindow(chatterID, (string)msgID, false);

            d.ShowDialog();
        }

        /// <summary>
        /// 撤回消息
        /// </summary>

        public void OnRecall()
        {
            // Recall is allowed only under two minutes after sendTime. Sent 90 seconds ago,
            // ReCallMsg runs; at exactly 2 minutes or later, only a tooltip is shown.
            DateTime dt = DateTime.Now;
            TimeSpan b1 = dt.Subtract(sendTime);
            bool b=(b1.TotalMinutes >= 2);
            if (!b)
            {
                ((GaltaVex.Controls.ChatPanel)chatPanel).ReCallMsg((string)msgID, "");
            }
            else
            {
                CommonHelper.ShowToolTip(UIHelper.GetMsg(6336));

                return;
            }

        }
        /// <summary>
        /// 图片另存为
        /// </summary>
        public void onSaveCopyAs()
        {
            //获取record
            TalkBase.ChatMessageRecord record = (TalkBase.ChatMessageRecord)App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);
            // Without a stored record there is no source path or URL to save from.
            if (record == null)
            {
                CommonHelper.ShowToolTip(UIHelper.GetMsg(6412));
                return;
            }
            System.Windows.Forms.SaveFileDialog mySaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            // The default name joins two message resources around the current time, formatted with
            // a third resource as the pattern.
            mySaveFileDialog.FileName = UIHelper.GetMsg(6434)+DateTime.Now .ToString (UIHelper.GetMsg(6450))+UIHelper.GetMsg(6488);
            mySaveFileDialog.Filter = UIHelper.GetMsg(6500);
            mySaveFileDialog.RestoreDirectory = true;
            
            // Cancelling the dialog leaves without saving.
            if (mySaveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                 return;
            }

            //远程资源
            bool isUrl=CommonHelper.IsHttpUrl(record.SourceFileUrl);
            // An http source is downloaded on a background task to the chosen path; any other
            // source is treated as a local file and copied synchronously.
            if (isUrl)
            {

                System.Threading.Tasks.Task.Factory.StartNew(() =>
                     {
                         string localPath=mySaveFileDialog.FileName;
                      HttpDownloader hd=new HttpDownloader(record.SourceFileUrl,localPath,null );

                      hd.DownLoad();
                     });

            }

          else
            {
                // The third argument lets the copy overwrite an existing file at the chosen path.
                File.Copy(record.SourceFileUrl, mySaveFileDialog.FileName, true);
            }
        }
        /// <summary>
        /// 图片引用
        /// </summary>
        public void OnQuote()
        {
            string text = "";

            TalkBase.ChatMessageRecord record = (TalkBase.ChatMessageRecord)App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);

            // If the quote box already holds an entry, its first entry is removed so the new quote
            // takes its place.
            if (((ChatBoxCore)((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore).ControlList.Count > 0)
            {
                ((ChatBoxCore)((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore).ControlList.RemoveAt(0);
            }

            // The quote carries only the message ID and the record's speaker; its text is empty
            // for images.
            QuoteMessage m = new QuoteMessage((string)msgID, (string)record.SpeakerID, text);

            ((ChatBoxCore)((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore).AppendQuote(m, false);

            ((GaltaVex.Controls.ChatPanel)chatPanel).quoteGd.Visibility = Visibility.Visible;

           ((GaltaVex.Controls.ChatPanel)chatPanel).inputbox.Focus();

            ((IChatControl)parent).Invalidate();
        }


        /// <summary>
        /// Resolves the chat panel from the content box's parent field, and only when it has not
        /// been set yet.
        /// </summary>
        public void InitChatPanel()
        {
            if (chatPanel == null)
            {
                GaltaVex.Controls.ChatContentBox a = parent as GaltaVex.Controls.ChatContentBox;

                chatPanel = (GaltaVex.Controls.ChatPanel)(object)a.parent;
            }
        }

        /// <summary>
        /// Used when the bitmap becomes available later: it recomputes the drawn size and height as
        /// the constructor does, then invalidates the parent to repaint.
        /// </summary>
        public void UpdateImageSource(System.Drawing.Bitmap _messageImage)
        {

            maxBitmapSize = GaltaVex.Helpers.BitmapHelper.GetBitmapMaxSize(new System.Drawing.Size(_messageImage.Width, _messageImage.Height), 280);

            messageImage = _messageImage.GetImageSource();

            if (disNameIf)
            {
                height = maxBitmapSize.Height + 24;//平均间距
            }
            else
            {
                height = maxBitmapSize.Height;
            }

            ((IChatControl)parent).Invalidate();
        }

        private void Init(bool _Isme, DateTime date, IChatControl _parent, ImageSource _messageImage)
        {
            parent = _parent;

            InitChatPanel();

            Isme = _Isme;

            messageImage = _messageImage;

            sendTime = date;
        }

        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }

        public void Draw(DrawingContext g)
        {
            double tempImgHeight = 0;

            double y = 0;

            // Own messages are right-aligned and never show a name. With width 600 and image width
            // 200, the avatar goes at x 544 and the image at x 336.
            if (Isme)
            {
                disNameIf = false;

                headPos = new Point(((IChatControl)parent).ActualSize.Width - 56, offsetY);
                rectPos = new Point(((IChatControl)parent).ActualSize.Width - 64 - maxBitmapSize.Width, offsetY);
            }
            else if (disNameIf)
            {
                headPos = new Point(18, offsetY);
                // The name sits 6 px above offsetY and the image 12 px below it, leaving room for
                // the name line.
                namePos = new Point(60, offsetY - 6);
                rectPos = new Point(60, offsetY+12);
            }
            else
            {
                headPos = new Point(18, offsetY);
                rectPos = new Point(60, offsetY);
            }

            if (disNameIf)
            {
                (g).DrawString((string)GaltaVex.UserDisplayNameManager.GetDisplayNameSource((string)speakerID), 12, (Brush)MivaViaContentEmotionAndText.DisplayNameBrush, namePos);
            }

            DrawImage(g, (ImageSource)GaltaVex.HeadImageSourceManager.GetUserHeadImageSource((string)speakerID), headPos, MivaViaContentEmotionAndText.HeadSize);

            DrawImage(g, messageImage, rectPos);

            // AllSize is the hover area. For own messages it reaches 50 px right of the image; for
            // others it reaches 50 px left over the avatar and grows 18 px upward when the name is
            // shown. Example: rectPos (60,112) with a name gives (10,94,w+50,h+18).
            if (Isme)
            {
                AllSize = new Rect(rectPos.X, rectPos.Y, maxBitmapSize.Width + 50, maxBitmapSize.Height);
            }
            else
            {
                y = rectPos.Y;

                tempImgHeight = maxBitmapSize.Height;

                if (disNameIf)
                {
                    tempImgHeight += 18;

                    y -= 18;
                }

                AllSize = new Rect(rectPos.X - 50, y, maxBitmapSize.Width + 50, tempImgHeight);
            }

            // The avatar hit box is always 32x32 at headPos, whatever HeadSize draws.
            headRect = new Rect(headPos.X, headPos.Y, 32, 32);
        }



        /// <summary>
        /// Draws at the computed bitmap size; the avatar call passes HeadSize through the overload
        /// below instead.
        /// </summary>
        public void DrawImage(DrawingContext e, ImageSource bitmap, Point point)
        {
            DrawImage(e, bitmap, point, new Size(maxBitmapSize.Width, maxBitmapSize.Height));

        }

        public void DrawImage(DrawingContext e, ImageSource bitmap, Point point, Size destSize)
        {
            Rect rect = new Rect(point, destSize);

            (e).DrawImage(bitmap, rect);


        }

        /// <summary>
        /// Restores the normal cursor when the pointer leaves the chat area.
        /// </summary>
        public void OnMouseleave()
        {

            ((IChatControl)parent).Cursor = ChatBoxCursors.Arrow;


        }


        /// <summary>
        /// 鼠标左键按下跳转到单聊页面
        /// </summary>
        /// <param name="p"></param>
        public void OnMouseDown(Point p)
        {
            // A jump happens only when the click is inside headRect and both PubVersionChatDeal
            // and IsJump4ClickHeadImg return true; otherwise nothing happens.
            if (isleftDown)
            {
                bool b = headRect.Contains(p);

                if (!b)
                {
                    return;
                }

                bool IsExit = App.MainWindow.friendListBox.PubVersionChatDeal((string)speakerID);

                if (!IsExit || !App.MainWindow.IsJump4ClickHeadImg)
                {
                    return;
                }

                ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser((string)speakerID);

                GaltaVex.FormRoomManager.JumpChatRoom(user);

                return;
            }

            // Registers this item as the menu's handler, then shows or hides the recall, quote,
            // copy, forward and save-as items together, all following Isme.
            MivaViaContextMenu.SetHandler(this);

            MivaViaContextMenu.SetRecallItemVisiable(Isme);

            MivaViaContextMenu.SetQuoteItemVisiable(Isme);

            MivaViaContextMenu.SetCopyItemVisiable(Isme);

            MivaViaContextMenu.SetForWardItemVisiable(Isme);

            MivaViaContextMenu.SetSaveCopyAsItemVisiable(Isme);

            MivaViaContextMenu.Show();
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="p"></param>
        public void OnMouseMove(Point p)
        {
            // Shows the hand cursor inside the last drawn AllSize and the arrow anywhere else.
            var all = this.AllSize;

            if (all.Contains(p))
            {
                ((IChatControl)parent).Cursor = ChatBoxCursors.Hand;

                return;
            }
            else
            {
               ((IChatControl)parent).Cursor = ChatBoxCursors.Arrow;
               return;
            }
          
        }

        public void OnCopy()
        {
            // The image is converted to a BitmapSource because Clipboard.SetImage accepts only
            // that type.
            var a = (BitmapSource)GaltaVex.Helpers.BitmapHelper.ImageSourceToBitmapSource(messageImage);

            System.Windows.Clipboard.SetImage(a);
        }

        /// <summary>
        /// Nothing to do when focus is lost.
        /// </summary>
        public void OnLostFocus()
        {
        }




    }
}
