// Stand-in for ESBasic (the maker's closed library): a timer that calls each added callback once, after its delay.
using System.Collections.Generic;
using System.Threading;

namespace ESBasic.Threading.Timers
{
    /// <summary>
    /// 回调定时器：每个加入的回调在其延时（秒）到达后被调用一次；Stop 取消所有尚未到期的回调。
    /// </summary>
    public class CallbackTimer<T>
    {
        private readonly List<Timer> timers = new List<Timer>();

        public void AddCallback(int delayInSecs, CbGeneric<T> callback, T arg)
        {
            Timer timer = null;
            timer = new Timer(delegate
            {
                lock (this.timers)
                {
                    // 已被 Stop 取消的不再回调。
                    if (!this.timers.Remove(timer))
                    {
                        return;
                    }
                }
                timer.Dispose();
                callback(arg);
            });
            lock (this.timers)
            {
                this.timers.Add(timer);
            }
            timer.Change(delayInSecs * 1000, Timeout.Infinite);
        }

        public void Stop()
        {
            lock (this.timers)
            {
                foreach (Timer timer in this.timers)
                {
                    timer.Dispose();
                }
                this.timers.Clear();
            }
        }
    }
}
