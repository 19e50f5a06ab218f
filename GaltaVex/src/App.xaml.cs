/*
 * Runs the WPF application's startup, login hand-off and shutdown. On Startup it switches to
 * software rendering, raises the thread pool's minimum worker count, waits for a previous process
 * whose ID is passed as the first argument, and brings an existing same-name instance to the front
 * and exits. It then sets up resources, serializers and length limits, creates the passive engine,
 * resource center and dynamic-group and network-disk handlers, merges the handlers into one
 * complex handler and shows the login window. initialze must run after the engine has a current
 * user ID: it creates the per-user directory and main window, finishes the handlers and hooks the
 * global exception handlers. The engine and shared objects sit in static fields, and Exit closes
 * the engine.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using TalkBase;
using TalkBase.Client;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Serialization;
using GaltaVex.Views;
using System.Runtime.InteropServices;
using EvteMex;
using ESFramework.Boost.NetworkDisk;
using ESFramework.Boost.DynamicGroup.Passive;
using ESFramework.Boost.NetworkDisk.Passive;
using System.Diagnostics;
using ESPlus.Rapid;
using ESBasic.Loggers;

namespace GaltaVex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// When true, the single-instance check in Application_Startup is skipped, so several
        /// copies can run side by side.
        /// </summary>
        internal static bool TestVersion = false;//外发时改为false. 在测试环境中改为true。
        
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        /// <summary>
        /// Created once in Application_Startup and shared through this static field;
        /// Application_Exit closes it.
        /// </summary>
        internal static IRapidPassiveEngine PassiveEngine;
        internal static MainWindow MainWindow;
        /// <summary>
        /// Holds the four handlers merged in Application_Startup; it is the object passed to the
        /// login window.
        /// </summary>
        internal static ComplexCustomizeHandler complexHandler;
        internal static bool IsOrgEnable;
        internal static bool IsSensitiveWordEnabled; //会话敏感词
        internal static ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> ResourceCenter;
        /// <summary>
        /// Created in Application_Startup but given the engine's file outter only in initialze,
        /// once a user is known.
        /// </summary>
        internal NDiskPassiveHandler nDiskPassiveHandler;
        internal DynamicGroupOutter dynamicGroupOutter;
        /// <summary>
        /// Both paths end in a backslash, so a file name can be appended directly.
        /// </summary>
        internal static string commentResoures = AppDomain.CurrentDomain.BaseDirectory + "Resources\\";
        internal static string commentEmotion = AppDomain.CurrentDomain.BaseDirectory + "Emotion\\";
        private bool createdNew;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowMainWindow(Process process)
        {
            // The handle is zero when the process has no main window yet; then nothing is shown or
            // activated.
            IntPtr ptr = process.MainWindowHandle;
            if (ptr != IntPtr.Zero)
            {
                // Show command 1 is SW_SHOWNORMAL, which restores a minimized window before it is
                // brought to the front.
                ShowWindowAsync(ptr, 1);
                SetForegroundWindow(ptr);
            }
        }
        /// <summary>
        /// Stands for a string table whose text is not in the project: returns the id as text.
        /// </summary>
        internal static string GetString(int id)
        {
            return id.ToString();
        }

        /// <summary>
        /// Stands for a string table whose text is not in the project: returns the key as text.
        /// </summary>
        internal static string GetString(string key)
        {
            return key;
        }

        //是否在线
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WhetherOnline()
        {
            // Needs ResourceCenter to be created first; when offline it shows a tooltip as well as
            // returning false.
            bool isOnline = true;
            if (!App.ResourceCenter.RapidPassiveEngine.Connected)
            {
                CommonHelper.ShowToolTip(GaltaVex.Properties.Resources.OffLine);
                isOnline = false;
            }
            return isOnline;
        }
        //检测当前环境是否存在同名进程
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Process GetExistProcess()
        {
            Process current = Process.GetCurrentProcess();
            // Processes are matched only by name, so another copy of the same executable name is
            // found wherever it runs from.
            Process[] processes = Process.GetProcessesByName(current.ProcessName); //获得同名进程
            Process exsitProcess = null;
            for (int i = 0; i < processes.Length; i++)//遍历有没有其他进程ID不一样的同名进程
            {
                Process process = processes[i];
                // The current process is in the list too, so it is skipped by ID; the first other
                // match is returned, or null if none.
                if (process.Id != current.Id)
                {
                    if (Assembly.GetExecutingAssembly().Location == current.MainModule.FileName)//判断是否是同一路径的
                    {
                        exsitProcess = process;
                        break;
                    }
                }
            }
            return exsitProcess;
        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The engine is created during Startup; ResourceCenter holds it only once initialze has run.
            App.PassiveEngine.Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Applies to every window in the process, so nothing is drawn with hardware
                // acceleration.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                ThreadPool.GetMinThreads(out int _, out int minIOC);
                ThreadPool.GetMaxThreads(out int maxWorkThreads, out int _);
                // Only the worker minimum changes: it becomes the maximum worker count, e.g. a
                // maximum of 2047 gives a minimum of 2047, while the IO minimum keeps its value,
                // so the pool creates worker threads on demand instead of throttling.
                ThreadPool.SetMinThreads(maxWorkThreads, minIOC);

                // A copy restarted for a new login is given the old process's ID and waits for
                // that process to end, so the check below does not find it.
                int oldProcessID;
                // A missing or non-numeric first argument skips the wait.
                if (e.Args.Length > 0 && int.TryParse(e.Args[0], out oldProcessID))
                {
                    try
                    {
                        // Blocks the startup thread until the old process ends; GetProcessById
                        // throws ArgumentException when no process has that ID.
                        Process.GetProcessById(oldProcessID).WaitForExit();
                    }
                    catch (ArgumentException)
                    {
                        // the old process has already ended
                    }
                }
                // The check runs only when TestVersion is false and createdNew is false.
                if (TestVersion == false && !createdNew)
                {
                    Process existProcess = GetExistProcess();
                    if (existProcess != null)//有旧进程
                    {
                        ShowMainWindow(existProcess);
                        CommonHelper.ShowToolTip("程序已在运行中");
                        // Exits at once, so the rest of startup never runs and no login window
                        // appears.
                        Environment.Exit(0);
                    }
                }
                SystemSettings.Singleton.CreateSystemDirectory();
                // Must precede TalkClientInitializer, which takes Icon64, MainBackImage and
                // EmotionDictionary from GlobalResourceManager.
                GlobalResourceManager.Initialize();//先初始化

                #region 3、初始化与talk相关的控件
                TalkBase.Client.TalkClientInitializer.Initialize(GlobalResourceManager.Icon64, GlobalResourceManager.MainBackImage, GlobalResourceManager.EmotionDictionary);
                #endregion
                CompactPropertySerializer.SetDefault(new EvteMex.ExtenseCompactPropertySerializer());
                // User IDs are limited to 20 characters in both OMCS and ESPlus.
                OMCS.GlobalUtil.SetMaxLengthOfUserID(20);
                ESPlus.GlobalUtil.SetMaxLengthOfUserID(20);
                // 1024 * 1024 * 10 = 10,485,760, the message length limit.
                ESPlus.GlobalUtil.SetMaxLengthOfMessage(1024 * 1024 * 10);

                #region 4、开始登录
                // The engine is only created and configured here; no login happens in this method.
                PassiveEngine = RapidEngineFactory.CreatePassiveEngine();//先创建引擎；
                PassiveEngine.SystemToken = "YOUR_SYSTEM_TOKEN";
                PassiveEngine.Logger = GlobalResourceManager.Logger;
                ResourceCenter = new ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization>();
                // Needs the engine and the client cache, so it follows their creation.
                ClientBusinessOutter.Instance.Initialize(PassiveEngine, ResourceCenter.ClientGlobalCache);
                dynamicGroupOutter = new DynamicGroupOutter();
                // Group members are not reached by peer-to-peer connections when they connect.
                dynamicGroupOutter.TryP2PWhenGroupmateConnected = false;
                dynamicGroupOutter.RapidPassiveEngine = PassiveEngine;
                DynamicGroupPassiveHandler dynamicGroupPassiveHandler = new DynamicGroupPassiveHandler();
                dynamicGroupPassiveHandler.Initialize(dynamicGroupOutter);

                nDiskPassiveHandler = new NDiskPassiveHandler();
                ClientBusinessHandler clientBusinessHandler = new ClientBusinessHandler();
                // All incoming custom messages go through this one handler, which wraps the four
                // handlers in this order.
                complexHandler = new ComplexCustomizeHandler(new IIntegratedCustomizeHandler[] { ResourceCenter.TalkBaseHandler, clientBusinessHandler, nDiskPassiveHandler, dynamicGroupPassiveHandler });
                // Passing this App lets the login window reach the internal initialze method.
                new LoginWindow(complexHandler, this).Show();
                #endregion
            }
            catch (System.Exception ex)
            {
                // Any startup failure is logged and shown as a tooltip; the process keeps running
                // with no login window.
                GlobalResourceManager.Logger.Log(ex, "app Application_Startup", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public App()
        {
            this.InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void test()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void initialze()
        {
            // Uses CurrentUserID, so it must run only after the engine has a logged-in user.
            SystemSettings.Singleton.CreatePersonDirectory(PassiveEngine.CurrentUserID);
            MainWindow = new MainWindow();
            MainWindow.Initialize();
            nDiskPassiveHandler.Initialize(PassiveEngine.FileOutter, null, GlobalResourceManager.Logger);
            this.dynamicGroupOutter.Initialize(PassiveEngine.CurrentUserID);  
            // The handlers are hooked only here, so exceptions before initialze runs do not reach
            // them.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        //界面线程未手动捕获的异常
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled keeps the application running instead of ending
                // it.
                e.Handled = true;
                GlobalResourceManager.Logger.Log(e.Exception, "界面线程未捕获的异常", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(e.Exception.Message);
            }
            catch (Exception ex)
            {
                // If logging or the tooltip fails, that second error is logged and the original
                // message is shown again.
                GlobalResourceManager.Logger.Log(ex, "处理界面异常时发生错误", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(e.Exception.Message);
            }
        }
        //非界面线程未捕获的异常
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                StringBuilder nonGridException = new StringBuilder();
                // IsTerminating is true when the runtime will end the process after this handler
                // returns.
                bool isTerminate = e.IsTerminating;
                if (isTerminate)
                {
                    nonGridException.Append("程序崩溃!");
                }
                nonGridException.Append("全局异常!");
                // ExceptionObject need not be an Exception, so other objects are appended by their
                // ToString text.
                if (e.ExceptionObject is Exception)
                {
                    Exception ex = e.ExceptionObject as Exception;
                    nonGridException.Append(ex.Message);
                }
                else
                {
                    nonGridException.Append(e.ExceptionObject);
                }
                CommonHelper.ShowToolTip(nonGridException.ToString());
            }
            catch (System.Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "处理非界面异常时发生错误!", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 确保记录未觉察错误
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            CommonHelper.ShowToolTip(e.Exception.Message);
            // Marking it observed stops the task exception from being escalated further.
            e.SetObserved();
        }

        //因窗体关闭引起的无效值异常
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            COMException comException = e.Exception as COMException;
            // Only a COMException with this one error code is marked handled; any other exception
            // is left unhandled by this method.
            if (comException != null && comException.ErrorCode == -2147221040)
            {
                e.Handled = true;
            }
        }
    }
}
