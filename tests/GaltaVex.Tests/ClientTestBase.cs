using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ESBasic.Security;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using TalkBase;
using Xunit;
using Center = TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization>;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 进程内的 TalkServer 与经 ResourceCenter 登录的客户端（ClientFlowTests 与 GroupFlowTests 共用）。
    /// </summary>
    public abstract class ClientTestBase : IDisposable
    {
        private static readonly Dictionary<string, string> passwords = new Dictionary<string, string> { { "10001", "111111" }, { "10002", "222222" }, { "10004", "444444" }, { "admin", "admin123" } };
        protected readonly TalkServer.Server server = new TalkServer.Server(0, "users.json");
        protected readonly string root = Path.Combine(Path.GetTempPath(), "clientflow-" + Guid.NewGuid().ToString("N"));
        protected readonly List<IRapidPassiveEngine> engines = new List<IRapidPassiveEngine>();

        protected ClientTestBase()
        {
            this.server.Start();
        }

        public void Dispose()
        {
            this.engines.ForEach(e => e.Close());
            this.server.Stop();
            if (Directory.Exists(this.root))
            {
                Directory.Delete(this.root, true);
            }
            if (Directory.Exists(this.server.Files.Folder))
            {
                Directory.Delete(this.server.Files.Folder, true);
            }
        }

        /// <summary>
        /// 像应用那样：构造资源中心，把 TalkBaseHandler 交给引擎登录，加载（BatchLoadCompleted），再取离线消息。
        /// 用户目录默认为 root 下以用户ID命名的目录。
        /// </summary>
        protected Center Login(string userID, Action<Center> beforeLoad = null, string folder = null)
        {
            Center center = new Center();
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            ComplexCustomizeHandler handler = new ComplexCustomizeHandler(new IIntegratedCustomizeHandler[] { center.TalkBaseHandler });
            LogonResponse response = engine.Initialize(userID, SecurityHelper.MD5String2(passwords[userID]), "127.0.0.1", this.server.Port, handler);
            Assert.Equal(LogonResult.Succeed, response.LogonResult);
            this.engines.Add(engine);
            bool loaded = false;
            center.ClientGlobalCache.BatchLoadCompleted += () => loaded = true;
            beforeLoad?.Invoke(center);
            center.Initialize(engine, folder ?? Path.Combine(this.root, userID));
            Assert.True(loaded);
            center.ClientOutter.RequestOfflineMessages();
            return center;
        }

        protected static T Next<T>(BlockingCollection<T> received)
        {
            T item;
            Assert.True(received.TryTake(out item, 5000), "nothing arrived");
            return item;
        }

        protected static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        protected static BlockingCollection<ChatMessageRecord> Messages(Center center)
        {
            BlockingCollection<ChatMessageRecord> received = new BlockingCollection<ChatMessageRecord>();
            center.TalkBaseHandler.ChatMessageReceived += (source, type, record) => received.Add(record);
            return received;
        }
    }
}
