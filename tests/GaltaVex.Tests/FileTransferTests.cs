using System;
using System.IO;
using System.Threading.Tasks;
using ESBasic.Security;
using ESFramework;
using ESFramework.Boost.NetworkDisk.Passive;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;
using TalkBase;
using Xunit;
using Center = TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization>;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 文件经由服务器传送（离线文件，经资源中心登录并发送）。两个引擎登录到进程内的 TalkServer。
    /// </summary>
    public class FileTransferTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly TalkServer.Server server = new TalkServer.Server(0, "users.json");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));
        private readonly IRapidPassiveEngine zhang = RapidEngineFactory.CreatePassiveEngine();
        private readonly IRapidPassiveEngine li = RapidEngineFactory.CreatePassiveEngine();

        public FileTransferTests()
        {
            this.server.Start();
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            this.zhang.Close();
            this.li.Close();
            this.server.Stop();
            Directory.Delete(this.folder, true);
            if (Directory.Exists(this.server.Files.Folder))
            {
                Directory.Delete(this.server.Files.Folder, true);
            }
        }

        /// <summary>
        /// 像应用那样登录：TalkBaseHandler 与 NDiskPassiveHandler 交给引擎，再初始化资源中心。
        /// </summary>
        private Center LogonCenter(IRapidPassiveEngine engine, string userID, string password)
        {
            Center center = new Center();
            NDiskPassiveHandler nDiskPassiveHandler = new NDiskPassiveHandler();
            LogonResponse response = engine.Initialize(userID, SecurityHelper.MD5String2(password), "127.0.0.1", this.server.Port, new ComplexCustomizeHandler(new IIntegratedCustomizeHandler[] { center.TalkBaseHandler, nDiskPassiveHandler }));
            Assert.Equal(LogonResult.Succeed, response.LogonResult);
            center.Initialize(engine, Path.Combine(this.folder, userID));
            nDiskPassiveHandler.Initialize(engine.FileOutter, null, null);
            return center;
        }

        private string NewFile(string name, int size)
        {
            byte[] bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            string path = Path.Combine(this.folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static T Await<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(Wait), "the transfer event did not come");
            return source.Task.Result;
        }

        [Fact]
        public void OfflineFile_ReachesTheFriendWholeWhenHeLogsOn()
        {
            string path = this.NewFile("report.bin", 70000);
            string guid = Guid.NewGuid().ToString();
            string savePath = Path.Combine(this.folder, "in", "report.bin");
            var uploaded = new TaskCompletionSource<ITransferingProject>();
            var request = new TaskCompletionSource<string>();
            var received = new TaskCompletionSource<ITransferingProject>();
            this.zhang.FileOutter.FileTransferingEvents.FileTransCompleted += p => uploaded.TrySetResult(p);
            this.li.FileOutter.FileRequestReceived += (projectID, senderID, senderType, fileName, totalSize, resumed, comment) =>
            {
                request.TrySetResult(senderID + "|" + fileName + "|" + totalSize + "|" + Comment4OfflineFile.ParseGuID(comment));
                this.li.FileOutter.BeginReceiveFile(projectID, savePath);
            };
            this.li.FileOutter.FileTransferingEvents.FileTransCompleted += p => received.TrySetResult(p);
            Center center = this.LogonCenter(this.zhang, "10001", "111111");

            // 李四尚未登录：文件先交给服务器（FriendChatBox 的发送方式）。
            center.RapidPassiveEngine.FileOutter.BeginSendFile2(null, path, Comment4OfflineFile.BuildComment("10002", center.CurrentClientType, guid), new SendingFileParas(20480, 0), guid);
            TransferingProject sent = (TransferingProject)Await(uploaded);
            Assert.True(NetServer.IsServerUser(sent.DestUserID));

            this.LogonCenter(this.li, "10002", "222222");
            Assert.Equal("10001|report.bin|70000|" + guid, Await(request));
            TransferingProject got = (TransferingProject)Await(received);
            Assert.False(got.IsSender);
            Assert.Equal(savePath, got.OriginPath);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(savePath));
        }
    }
}
