// Stand-in for ESPlus (the maker's closed library): the client engine, over one TCP connection to the stand-in server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;

namespace ESPlus.Rapid
{
    internal partial class RapidPassiveEngine : IRapidPassiveEngine, ICustomizeOutter, IBasicOutter
    {
        private const int ReplyTimeoutMs = 30000;
        private const int ReconnectIntervalMs = 2000;

        private readonly object locker = new object();
        private readonly Dictionary<int, PendingQuery> pendingQueries = new Dictionary<int, PendingQuery>();
        private readonly BlockingCollection<Action> dispatchQueue = new BlockingCollection<Action>();
        private Thread dispatchThread;
        private Link link;
        private volatile int session;
        private int lastRequestID;
        private string currentUserID;
        private string password;
        private string serverIP;
        private int serverPort;
        private ICustomizeHandler customizeHandler;

        public event CbGeneric ConnectionInterrupted;

        public event CbGeneric<LogonResponse> RelogonCompleted;

        public event CbGeneric BeingKickedOut;

        public string SystemToken { get; set; }

        public IAgileLogger Logger { get; set; }

        public bool SecurityLogEnabled { get; set; }

        public string CurrentUserID
        {
            get { return this.currentUserID; }
        }

        public ClientType CurrentClientType
        {
            get { return ClientType.PC; }
        }

        public bool Connected
        {
            get { return this.link != null; }
        }

        public ICustomizeOutter CustomizeOutter
        {
            get { return this; }
        }

        public IBasicOutter BasicOutter
        {
            get { return this; }
        }

        /// <summary>
        /// The stand-in server keeps one session per user (a second logon is refused), so this is
        /// this engine's device while it is connected.
        /// </summary>
        public List<ClientType> GetMyOnlineDevice()
        {
            List<ClientType> list = new List<ClientType>();
            if (this.Connected)
            {
                list.Add(this.CurrentClientType);
            }
            return list;
        }

        #region Logon
        public LogonResponse Initialize(string userID, string password, string serverIP, int serverPort, ICustomizeHandler customizeHandler)
        {
            if (userID.Length > GlobalUtil.MaxLengthOfUserID)
            {
                throw new ArgumentException("The userID is longer than " + GlobalUtil.MaxLengthOfUserID + " characters.");
            }
            this.Close();
            Link newLink;
            LogonResponse response = this.Logon(userID, password, serverIP, serverPort, out newLink);
            if (response.LogonResult == LogonResult.Succeed)
            {
                lock (this.locker)
                {
                    this.currentUserID = userID;
                    this.password = password;
                    this.serverIP = serverIP;
                    this.serverPort = serverPort;
                    this.customizeHandler = customizeHandler;
                    if (this.dispatchThread == null)
                    {
                        this.dispatchThread = new Thread(this.DispatchLoop) { IsBackground = true, Name = "RapidPassiveEngine dispatch" };
                        this.dispatchThread.Start();
                    }
                }
                this.Attach(newLink);
            }
            return response;
        }

        public string QueryBeforeLogin(string serverIP, int serverPort, int informationType, string message)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(serverIP, serverPort);
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = ReplyTimeoutMs;
                new Packet { Kind = PacketKind.QueryBeforeLogin, InformationType = informationType, Text = message }.WriteTo(stream);
                Packet reply = Packet.ReadFrom(stream);
                if (reply == null)
                {
                    throw new Exception("The server closed the connection without answering.");
                }
                return reply.Text;
            }
        }

        public void Close()
        {
            Link old;
            lock (this.locker)
            {
                this.session++;
                old = this.link;
                this.link = null;
            }
            if (old != null)
            {
                old.Close();
            }
            this.FailPendingQueries();
        }

        /// <summary>
        /// Connects and logs on; on success newLink is the open connection, otherwise it is closed and null.
        /// </summary>
        private LogonResponse Logon(string userID, string password, string serverIP, int serverPort, out Link newLink)
        {
            newLink = null;
            Link l = new Link(new TcpClient());
            try
            {
                l.Client.Connect(serverIP, serverPort);
                l.Stream = l.Client.GetStream();
                l.Stream.ReadTimeout = ReplyTimeoutMs;
                new Packet { Kind = PacketKind.Logon, SourceUserID = userID, Text = password, ClientType = this.CurrentClientType }.WriteTo(l.Stream);
                Packet reply = Packet.ReadFrom(l.Stream);
                if (reply == null || reply.Kind != PacketKind.LogonReply)
                {
                    throw new Exception("The server closed the connection without answering the logon.");
                }
                LogonResponse response = new LogonResponse((LogonResult)reply.Result, reply.Text);
                if (response.LogonResult == LogonResult.Succeed)
                {
                    l.Stream.ReadTimeout = Timeout.Infinite;
                    newLink = l;
                }
                else
                {
                    l.Close();
                }
                return response;
            }
            catch
            {
                l.Close();
                throw;
            }
        }

        private void Attach(Link newLink)
        {
            int mySession;
            lock (this.locker)
            {
                this.link = newLink;
                mySession = this.session;
            }
            Thread reader = new Thread(() => this.ReadLoop(newLink, mySession)) { IsBackground = true, Name = "RapidPassiveEngine reader" };
            reader.Start();
        }
        #endregion

        #region Receiving
        private void ReadLoop(Link current, int mySession)
        {
            try
            {
                Packet packet;
                while ((packet = Packet.ReadFrom(current.Stream)) != null)
                {
                    this.OnPacket(current, packet);
                }
            }
            catch (Exception)
            {
                // the connection ended
            }
            this.OnLinkEnded(current, mySession);
        }

        private void OnPacket(Link current, Packet packet)
        {
            switch (packet.Kind)
            {
                case PacketKind.Information:
                    if (this.HandleFilePacket(packet))
                    {
                        break;
                    }
                    ICustomizeHandler handler = this.customizeHandler;
                    if (handler != null)
                    {
                        string source = packet.SourceUserID ?? string.Empty;
                        this.dispatchQueue.Add(() => handler.HandleInformation(source, packet.ClientType, packet.InformationType, packet.Body));
                    }
                    break;
                case PacketKind.QueryReply:
                    PendingQuery query;
                    lock (this.pendingQueries)
                    {
                        this.pendingQueries.TryGetValue(packet.RequestID, out query);
                    }
                    if (query != null)
                    {
                        query.Reply = packet.Body;
                        query.Error = packet.Result == 0 ? null : packet.Text;
                        query.Done.Set();
                    }
                    break;
                case PacketKind.KickedOut:
                    current.Kicked = true;
                    break;
            }
        }

        private void DispatchLoop()
        {
            foreach (Action action in this.dispatchQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (this.Logger != null)
                    {
                        this.Logger.Log(ex, "ESPlus.Rapid.RapidPassiveEngine: customize handler", ErrorLevel.Standard);
                    }
                }
            }
        }

        private void OnLinkEnded(Link ended, int mySession)
        {
            lock (this.locker)
            {
                if (this.link != ended)
                {
                    return;
                }
                this.link = null;
            }
            ended.Close();
            this.FailPendingQueries();
            if (ended.Kicked)
            {
                CbGeneric kicked = this.BeingKickedOut;
                if (kicked != null)
                {
                    kicked();
                }
                return;
            }
            CbGeneric interrupted = this.ConnectionInterrupted;
            if (interrupted != null)
            {
                interrupted();
            }
            new Thread(() => this.Relogon(mySession)) { IsBackground = true, Name = "RapidPassiveEngine relogon" }.Start();
        }

        /// <summary>
        /// Tries to log on again every two seconds until the server answers; stops when Close or Initialize is called.
        /// </summary>
        private void Relogon(int mySession)
        {
            while (this.session == mySession)
            {
                Thread.Sleep(ReconnectIntervalMs);
                if (this.session != mySession)
                {
                    return;
                }
                Link newLink;
                LogonResponse response;
                try
                {
                    response = this.Logon(this.currentUserID, this.password, this.serverIP, this.serverPort, out newLink);
                }
                catch (Exception)
                {
                    continue;
                }
                if (newLink != null)
                {
                    lock (this.locker)
                    {
                        if (this.session != mySession)
                        {
                            newLink.Close();
                            return;
                        }
                    }
                    this.Attach(newLink);
                }
                CbGeneric<LogonResponse> completed = this.RelogonCompleted;
                if (completed != null)
                {
                    completed(response);
                }
                return;
            }
        }
        #endregion

        #region ICustomizeOutter
        public void Send(int informationType, byte[] info)
        {
            this.Send(null, informationType, info);
        }

        public void Send(string targetUserID, int informationType, byte[] info)
        {
            Link current = this.GetLink(info);
            current.Write(new Packet { Kind = PacketKind.Information, SourceUserID = this.currentUserID, DestUserID = targetUserID ?? NetServer.ServerUserID, InformationType = informationType, ClientType = this.CurrentClientType, Body = info });
        }

        public byte[] Query(int informationType, byte[] info)
        {
            Link current = this.GetLink(info);
            PendingQuery query = new PendingQuery();
            int requestID = Interlocked.Increment(ref this.lastRequestID);
            lock (this.pendingQueries)
            {
                this.pendingQueries[requestID] = query;
            }
            try
            {
                current.Write(new Packet { Kind = PacketKind.Query, RequestID = requestID, SourceUserID = this.currentUserID, DestUserID = NetServer.ServerUserID, InformationType = informationType, ClientType = this.CurrentClientType, Body = info });
                if (!query.Done.Wait(ReplyTimeoutMs))
                {
                    throw new TimeoutException("The server did not answer query " + informationType + " in time.");
                }
            }
            finally
            {
                lock (this.pendingQueries)
                {
                    this.pendingQueries.Remove(requestID);
                }
            }
            if (query.Error != null)
            {
                throw new Exception(query.Error);
            }
            return query.Reply;
        }

        private Link GetLink(byte[] info)
        {
            if (info != null && info.Length > GlobalUtil.MaxLengthOfMessage)
            {
                throw new ArgumentException("The message is longer than " + GlobalUtil.MaxLengthOfMessage + " bytes.");
            }
            Link current = this.link;
            if (current == null)
            {
                throw new InvalidOperationException("The engine is not connected to the server.");
            }
            return current;
        }

        private void FailPendingQueries()
        {
            lock (this.pendingQueries)
            {
                foreach (PendingQuery query in this.pendingQueries.Values)
                {
                    query.Error = "The connection to the server was lost.";
                    query.Done.Set();
                }
            }
        }
        #endregion

        private class PendingQuery
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
            public byte[] Reply;
            public string Error;
        }

        private class Link
        {
            public readonly TcpClient Client;
            public NetworkStream Stream;
            public volatile bool Kicked;

            public Link(TcpClient client)
            {
                this.Client = client;
            }

            public void Write(Packet packet)
            {
                lock (this)
                {
                    packet.WriteTo(this.Stream);
                }
            }

            public void Close()
            {
                this.Client.Close();
            }
        }
    }
}
