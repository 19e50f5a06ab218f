using System;
using System.IO;
using System.Threading.Tasks;
using ESBasic.Security;
using ESFramework;
using ESFramework.Boost.NetworkDisk;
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
    /// 文件经由服务器传送（离线文件，经资源中心登录并发送）、网盘、被拒绝和被取消的传送。两个引擎登录到进程内的 TalkServer。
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

        private void Logon(IRapidPassiveEngine engine, string userID, string password)
        {
            LogonResponse response = engine.Initialize(userID, SecurityHelper.MD5String2(password), "127.0.0.1", this.server.Port, new ComplexCustomizeHandler(new IIntegratedCustomizeHandler[0]));
            Assert.Equal(LogonResult.Succeed, response.LogonResult);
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

        [Fact]
        public void Folder_ReachesTheFriendWholeAsAFolderOfItsName()
        {
            string dir = Path.Combine(this.folder, "album");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.Move(this.NewFile("a.bin", 30000), Path.Combine(dir, "a.bin"));
            File.Move(this.NewFile("b.bin", 500), Path.Combine(dir, "sub", "b.bin"));
            string savePath = Path.Combine(this.folder, "in", "album");
            var received = new TaskCompletionSource<ITransferingProject>();
            this.li.FileOutter.FileRequestReceived += (projectID, senderID, senderType, fileName, totalSize, resumed, comment) => this.li.FileOutter.BeginReceiveFile(projectID, Path.Combine(this.folder, "in", fileName));
            this.li.FileOutter.FileTransferingEvents.FileTransCompleted += p => received.TrySetResult(p);
            this.Logon(this.zhang, "10001", "111111");
            this.Logon(this.li, "10002", "222222");

            string projectID;
            this.zhang.FileOutter.BeginSendFile(null, dir, Comment4OfflineFile.BuildComment("10002", ClientType.PC, "f"), new SendingFileParas(20480, 0), out projectID);
            Assert.Equal("album", Await(received).ProjectName);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "a.bin")), File.ReadAllBytes(Path.Combine(savePath, "a.bin")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "sub", "b.bin")), File.ReadAllBytes(Path.Combine(savePath, "sub", "b.bin")));
        }

        [Fact]
        public void NetworkDisk_UploadListDownloadDelete()
        {
            this.Logon(this.zhang, "10001", "111111");
            NDiskOutter disk = new NDiskOutter(this.zhang.FileOutter, this.zhang.CustomizeOutter);
            new NDiskPassiveHandler().Initialize(this.zhang.FileOutter, null, null);
            var uploaded = new TaskCompletionSource<ITransferingProject>();
            var downloaded = new TaskCompletionSource<ITransferingProject>();
            this.zhang.FileOutter.FileTransferingEvents.FileTransCompleted += p => (p.IsSender ? uploaded : downloaded).TrySetResult(p);
            string path = this.NewFile("plan.doc", 30000);

            disk.Upload("", "", path, "10001" + ConstValues.PATH_SPLIT_CHAR + "plan.doc");
            Assert.Equal("", ((TransferingProject)Await(uploaded)).DestUserID);
            SharedDirectory dir = disk.GetSharedDirectory("", "", "10001");
            Assert.True(dir.Valid);
            Assert.Equal("plan.doc", Assert.Single(dir.FileList).Name);
            Assert.Equal(30000UL, disk.GetNetworkDiskState("").SizeUsed);

            string savePath = Path.Combine(this.folder, "plan-copy.doc");
            Assert.True(disk.Download("", "", "10001\\plan.doc", savePath, true).Succeed);
            Await(downloaded);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(savePath));
            Assert.False(disk.Download("", "", "10001\\none.doc", savePath, true).Succeed);

            Assert.True(disk.Delete("", "", "10001\\", new System.Collections.Generic.List<string> { "plan.doc" }, new System.Collections.Generic.List<string>()).Succeed);
            Assert.Empty(disk.GetSharedDirectory("", "", "10001").FileList);
        }

        [Fact]
        public void RejectedAndCancelledTransfers_EndInTheirEvents()
        {
            this.Logon(this.zhang, "10001", "111111");
            this.Logon(this.li, "10002", "222222");
            var rejected = new TaskCompletionSource<FileTransDisrupttedType>();
            var response = new TaskCompletionSource<bool>();
            var cancelled = new TaskCompletionSource<string>();
            this.li.FileOutter.FileRequestReceived += (projectID, senderID, senderType, fileName, totalSize, resumed, comment) => this.li.FileOutter.RejectFile(projectID);
            this.li.FileOutter.FileTransferingEvents.FileTransDisruptted += (p, type, cause) => rejected.TrySetResult(type);
            this.zhang.FileOutter.FileResponseReceived += (p, agree) => response.TrySetResult(agree);
            this.zhang.FileOutter.FileTransferingEvents.FileTransDisruptted += (p, type, cause) => cancelled.TrySetResult(type + "|" + cause);

            string projectID;
            this.zhang.FileOutter.BeginSendFile(null, this.NewFile("a.txt", 100), Comment4OfflineFile.BuildComment("10002", ClientType.PC, "x"), new SendingFileParas(20480, 0), out projectID);
            Assert.Equal(FileTransDisrupttedType.RejectedByReceiver, Await(rejected));
            Assert.False(Await(response));

            // 第一块发出后取消：原因随中断事件带回。
            this.zhang.FileOutter.FileTransferingEvents.FileTransProgress += (id, total, done) => this.zhang.FileOutter.CancelTransfering(id, "OffineFileCanceled");
            this.zhang.FileOutter.BeginSendFile(null, this.NewFile("b.txt", 100000), Comment4OfflineFile.BuildComment("10002", ClientType.PC, "y"), new SendingFileParas(20480, 0), out projectID);
            Assert.Equal("ActiveCancel|OffineFileCanceled", Await(cancelled));
        }
    }
}
