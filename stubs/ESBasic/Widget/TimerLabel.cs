// Stand-in for ESBasic (the maker's closed library): a WinForms label showing the time elapsed while it is started.
using System;
using System.Windows.Forms;

namespace ESBasic.Widget
{
    /// <summary>
    /// 计时标签：Start 后每秒走一格，显示“时:分:秒”；Stop 暂停，Reset 归零。
    /// </summary>
    public class TimerLabel : Label
    {
        private readonly Timer timer = new Timer();
        private int seconds = 0;

        public TimerLabel()
        {
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.ShowTime();
        }

        public bool IsWorking
        {
            get { return this.timer.Enabled; }
        }

        public void Start()
        {
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }

        public void Reset()
        {
            this.seconds = 0;
            this.ShowTime();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            this.seconds++;
            this.ShowTime();
        }

        private void ShowTime()
        {
            this.Text = string.Format("{0:00}:{1:00}:{2:00}", this.seconds / 3600, this.seconds / 60 % 60, this.seconds % 60);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
