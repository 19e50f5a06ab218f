using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using ESBasic;
using ESFramework;

namespace TalkBase.Client
{
    /// <summary>
    /// 托盘图标：平时显示我的状态图标；有未处理的消息或通知时，在发送者的图标与空白之间闪烁。
    /// </summary>
    public class TwinkleNotifyIcon
    {
        /// <summary>
        /// 等待处理的一项（某单元的消息，或离线文件）。
        /// </summary>
        private class TwinkleItem
        {
            public string UnitID;
            public Icon Icon;
            public int LeftTicks;
        }

        private const int TwinkleInterval = 500;

        private ITwinkleNotifySupporter supporter;
        private NotifyIcon notifyIcon;
        private Timer twinkleTimer;
        private Icon statusIcon;
        private bool showBlank = false;
        private List<TwinkleItem> unhandleItems = new List<TwinkleItem>();
        private Queue<string> notifyQueue = new Queue<string>();

        /// <summary>
        /// 点击托盘图标时，有未处理消息则给出最早一项的单元ID。
        /// </summary>
        public event CbGeneric<string> UnhandleMessageClicked;

        /// <summary>
        /// 点击托盘图标（没有未处理的消息时）。
        /// </summary>
        public event CbSimple IconClicked;

        public TwinkleNotifyIcon(ITwinkleNotifySupporter supporter, ContextMenuStrip menu)
        {
            this.supporter = supporter;
            this.statusIcon = supporter.Icon64;
            this.notifyIcon = new NotifyIcon();
            this.notifyIcon.Icon = this.statusIcon;
            this.notifyIcon.ContextMenuStrip = menu;
            this.notifyIcon.MouseClick += new MouseEventHandler(this.notifyIcon_MouseClick);
            this.notifyIcon.Visible = true;
            this.twinkleTimer = new Timer();
            this.twinkleTimer.Interval = TwinkleInterval;
            this.twinkleTimer.Tick += new EventHandler(this.twinkleTimer_Tick);
        }

        /// <summary>
        /// 好友、群的加入请求等通知（元素为请求者ID）。
        /// </summary>
        public Queue<string> NotifyQueue
        {
            get { return this.notifyQueue; }
        }

        public Visibility Visibility
        {
            get { return this.notifyIcon.Visible ? Visibility.Visible : Visibility.Collapsed; }
            set { this.notifyIcon.Visible = value == Visibility.Visible; }
        }

        /// <summary>
        /// 托盘提示文字（气泡提示一次）。
        /// </summary>
        public void AnimateIcon_GB32(string text)
        {
            // NotifyIcon.Text 最多 63 个字符
            this.notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
            if (this.notifyIcon.Visible)
            {
                this.notifyIcon.ShowBalloonTip(3000, "", text, ToolTipIcon.Info);
            }
        }

        public void SetIconStatus(UserStatus status)
        {
            this.statusIcon = this.supporter.GetStatusIcon(status);
            if (!this.twinkleTimer.Enabled)
            {
                this.notifyIcon.Icon = this.statusIcon;
            }
        }

        /// <summary>
        /// 某单元有未处理的消息：其聊天窗口不是当前窗口时闪烁并提示音。
        /// </summary>
        public void AddTwinkleUnit(IUnit unit)
        {
            bool need;
            Icon icon;
            if (unit.UnitType == UnitType.User)
            {
                need = this.supporter.NeedTwinkle4User(unit.ID);
                icon = this.supporter.GetHeadIcon(unit.ID);
            }
            else if (unit.UnitType == UnitType.Group)
            {
                need = this.supporter.NeedTwinkle4Group(unit.ID);
                icon = this.supporter.GroupIcon;
            }
            else
            {
                need = this.supporter.NeedTwinkle4Org(unit.ID);
                icon = this.supporter.NoneIcon64;
            }
            if (need)
            {
                this.AddItem(unit.ID, icon, int.MaxValue);
            }
        }

        /// <summary>
        /// 发送者发来离线文件等：闪烁 count 次后停止。
        /// </summary>
        public void AddFlash(string senderID, ClientType senderType, int count)
        {
            if (this.supporter.NeedTwinkle4User(senderID))
            {
                this.AddItem(senderID, this.supporter.GetHeadIcon(senderID), count);
            }
        }

        /// <summary>
        /// 收到新的请求通知（好友或群）。
        /// </summary>
        public void AddNotify(string requesterID)
        {
            if (!this.supporter.NeedTwinkle4AddFriendNotify())
            {
                return;
            }
            this.notifyQueue.Enqueue(requesterID);
            this.supporter.PlayAudioAsyn();
            this.twinkleTimer.Start();
        }

        /// <summary>
        /// 该单元的消息已处理（打开了它的聊天窗口）。
        /// </summary>
        public void RemoveUnhanleMessage(IUnit unit)
        {
            this.unhandleItems.RemoveAll(p => p.UnitID == unit.ID);
            this.RefreshIcon();
        }

        /// <summary>
        /// 通知已查看：清空通知队列。
        /// </summary>
        public void ClickTypeISNotify()
        {
            this.notifyQueue.Clear();
            this.RefreshIcon();
        }

        private void AddItem(string unitID, Icon icon, int ticks)
        {
            this.unhandleItems.RemoveAll(p => p.UnitID == unitID);
            this.unhandleItems.Add(new TwinkleItem { UnitID = unitID, Icon = icon ?? this.supporter.NoneIcon64, LeftTicks = ticks });
            this.supporter.PlayAudioAsyn();
            this.twinkleTimer.Start();
        }

        private void RefreshIcon()
        {
            if (this.unhandleItems.Count == 0 && this.notifyQueue.Count == 0)
            {
                this.twinkleTimer.Stop();
                this.showBlank = false;
                this.notifyIcon.Icon = this.statusIcon;
            }
        }

        private void twinkleTimer_Tick(object sender, EventArgs e)
        {
            this.unhandleItems.RemoveAll(p => p.LeftTicks <= 0);
            foreach (TwinkleItem item in this.unhandleItems)
            {
                item.LeftTicks--;
            }
            this.RefreshIcon();
            if (!this.twinkleTimer.Enabled)
            {
                return;
            }
            this.showBlank = !this.showBlank;
            Icon icon = this.unhandleItems.Count > 0 ? this.unhandleItems[0].Icon : this.supporter.Icon64;
            this.notifyIcon.Icon = this.showBlank ? null : icon;
        }

        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (this.unhandleItems.Count > 0)
            {
                string unitID = this.unhandleItems[0].UnitID;
                this.unhandleItems.RemoveAt(0);
                this.RefreshIcon();
                if (this.UnhandleMessageClicked != null)
                {
                    this.UnhandleMessageClicked(unitID);
                }
                return;
            }
            if (this.IconClicked != null)
            {
                this.IconClicked();
            }
        }
    }
}
