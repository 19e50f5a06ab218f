using System;
using System.Windows;
using System.Windows.Threading;

namespace GaltaVex
{
    /// <summary>
    /// 在 WPF 界面线程上执行动作（GlobalResourceManager.UiSafeInvoker）：
    /// ActionOnUI 同步执行，已在界面线程上时直接调用；BeginActionOnUI 异步排队。
    /// </summary>
    public class WpfUiSafeInvoker
    {
        private Dispatcher Dispatcher
        {
            get { return Application.Current.Dispatcher; }
        }

        public void ActionOnUI(Action action)
        {
            Dispatcher dispatcher = this.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action);
        }

        public TResult ActionOnUI<TResult>(Func<TResult> func)
        {
            Dispatcher dispatcher = this.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                return func();
            }
            return dispatcher.Invoke(func);
        }

        /// <summary>
        /// action 须是无参委托。
        /// </summary>
        public void ActionOnUI(object action)
        {
            this.ActionOnUI(() => { ((Delegate)action).DynamicInvoke(); });
        }

        public void ActionOnUI<T1>(Action<T1> action, T1 a1)
        {
            this.ActionOnUI(() => action(a1));
        }

        public void ActionOnUI<T1, T2>(Action<T1, T2> action, T1 a1, T2 a2)
        {
            this.ActionOnUI(() => action(a1, a2));
        }

        public void ActionOnUI<T1, T2, T3>(Action<T1, T2, T3> action, T1 a1, T2 a2, T3 a3)
        {
            this.ActionOnUI(() => action(a1, a2, a3));
        }

        public void ActionOnUI<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> action, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6)
        {
            this.ActionOnUI(() => action(a1, a2, a3, a4, a5, a6));
        }

        public void ActionOnUI<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7> action, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7)
        {
            this.ActionOnUI(() => action(a1, a2, a3, a4, a5, a6, a7));
        }

        public void BeginActionOnUI(Action action)
        {
            this.Dispatcher.BeginInvoke(action);
        }
    }
}
