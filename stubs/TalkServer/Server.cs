// The stand-in IM server: logs clients on, registers users, relays one-way messages and answers queries through its handler tables.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ESBasic.Security;
using ESFramework;
using ESPlus.Rapid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalkServer
{
    /// <summary>
    /// Answers a query of one information type; the return value is the reply.
    /// </summary>
    public delegate byte[] QueryHandler(string sourceUserID, ClientType clientType, byte[] info);

    /// <summary>
    /// Handles a one-way message of one information type sent to the server.
    /// </summary>
    public delegate void InformationHandler(string sourceUserID, ClientType clientType, byte[] info);

    public partial class Server
    {
        private const string RegisterUserID = "register";

        private readonly Dictionary<int, QueryHandler> queryHandlers = new Dictionary<int, QueryHandler>();
        private readonly Dictionary<int, InformationHandler> informationHandlers = new Dictionary<int, InformationHandler>();
        private readonly Dictionary<int, Func<string, string>> queryBeforeLoginHandlers = new Dictionary<int, Func<string, string>>();
        private readonly Dictionary<string, Session> onlineSessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, List<Packet>> offlineMessages = new Dictionary<string, List<Packet>>();
        private readonly List<Session> sessions = new List<Session>();
        private readonly object deliveryLocker = new object();
        private TcpListener listener;

        public Server(int port, string usersFile)
        {
            this.Port = port;
            this.Data = ServerData.Load(usersFile);
            foreach (UserData user in this.Data.Users)
            {
                this.Users[user.UserID] = user;
            }
            this.RegisterBuiltInHandlers();
            this.Files = new FileService(this);
        }

        /// <summary>
        /// The listening port (the one given, or the one chosen by the system when 0 was given, once started).
        /// </summary>
        public int Port { get; private set; }

        public ServerData Data { get; private set; }

        /// <summary>
        /// Every account, by user ID.
        /// </summary>
        public ConcurrentDictionary<string, UserData> Users { get; } = new ConcurrentDictionary<string, UserData>();

        #region Handler tables
        private void RegisterBuiltInHandlers()
        {
            this.RegisterQueryBeforeLogin(2040, message => new JObject { { "Version", this.Data.Version } }.ToString(Formatting.None));
            this.RegisterQueryBeforeLogin(2050, message => this.Data.PhoneRegister ? "true" : "false");
            // 2536 refuses to send a registration code to a phone that an account already has.
            this.RegisterQueryBeforeLogin(2052, message => this.FindUserByPhone(message) != null ? "2536" : "0");
            this.RegisterQuery(22, this.GetUserPhone);
            this.RegisterTalkHandlers();
            this.RegisterBusinessHandlers();
            this.RegisterChatRecordHandlers();
        }

        public void RegisterQuery(int informationType, QueryHandler handler)
        {
            lock (this.queryHandlers)
            {
                this.queryHandlers[informationType] = handler;
            }
        }

        public void RegisterInformation(int informationType, InformationHandler handler)
        {
            lock (this.informationHandlers)
            {
                this.informationHandlers[informationType] = handler;
            }
        }

        public void RegisterQueryBeforeLogin(int informationType, Func<string, string> handler)
        {
            lock (this.queryBeforeLoginHandlers)
            {
                this.queryBeforeLoginHandlers[informationType] = handler;
            }
        }

        private static T Find<T>(Dictionary<int, T> table, int informationType) where T : class
        {
            lock (table)
            {
                T handler;
                table.TryGetValue(informationType, out handler);
                return handler;
            }
        }
        #endregion

        #region Built-in handlers
        /// <summary>
        /// Query 22: the user's phone (UTF-8), or null for an unknown user.
        /// </summary>
        private byte[] GetUserPhone(string sourceUserID, ClientType clientType, byte[] info)
        {
            UserData user;
            if (!this.Users.TryGetValue(Encoding.UTF8.GetString(info), out user) || user.Phone == null)
            {
                return null;
            }
            return Encoding.UTF8.GetBytes(user.Phone);
        }

        private UserData FindUserByPhone(string phone)
        {
            foreach (UserData user in this.Users.Values)
            {
                if (!string.IsNullOrEmpty(phone) && user.Phone == phone)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// "account?userName=..&name=..&pass=.." or "phone?userName=..&pass=..&phone=..&smsToken=..": answers what RegisterWindow reads.
        /// </summary>
        private string Register(string param)
        {
            int mark = param.IndexOf('?');
            string mode = mark < 0 ? param : param.Substring(0, mark);
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string pair in (mark < 0 ? string.Empty : param.Substring(mark + 1)).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    args[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            string pass;
            if (!args.TryGetValue("pass", out pass))
            {
                return "Error";
            }
            if (mode == "phone")
            {
                // The account is the phone, registered with the code sent to it (SendRegisterSmsCode), which is then used up.
                string phone, token, code, nickname;
                args.TryGetValue("phone", out phone);
                args.TryGetValue("smsToken", out token);
                if (this.FindUserByPhone(phone) != null)
                {
                    return "PhoneExists";
                }
                if (!this.SentSmsCodes.TryGetValue(phone ?? string.Empty, out code) || code != token)
                {
                    return "InvalidSMSToken";
                }
                this.SentSmsCodes.TryRemove(phone, out code);
                args.TryGetValue("userName", out nickname);
                UserData owner = new UserData { UserID = phone, Name = nickname, Phone = phone, PasswordMD5 = SecurityHelper.MD5String2(pass), OrgID = this.RootOrgID };
                return this.Users.TryAdd(phone, owner) ? "Succeed" + phone : "AccountExists";
            }
            if (mode != "account")
            {
                return "Error";
            }
            string account, name;
            args.TryGetValue("userName", out account);
            args.TryGetValue("name", out name);
            if (account == null || account == RegisterUserID || !Regex.IsMatch(account, "^[A-Za-z0-9_]{5,20}$"))
            {
                return "InvalidAccount";
            }
            UserData user = new UserData { UserID = account, Name = name, PasswordMD5 = SecurityHelper.MD5String2(pass), OrgID = this.RootOrgID };
            return this.Users.TryAdd(account, user) ? "Succeed" + account : "AccountExists";
        }

        /// <summary>
        /// A logon under no account and with no password digest is how SmsCodeButton asks, before logon, for a registration code
        /// for the phone given as the user ID: the code is kept in SentSmsCodes (and written to the console), and the answer is "_N-S-D_".
        /// </summary>
        private string SendRegisterSmsCode(string phone)
        {
            string code = new Random().Next(100000, 1000000).ToString();
            this.SentSmsCodes[phone ?? string.Empty] = code;
            Console.WriteLine("SMS code for " + phone + ": " + code);
            return "_N-S-D_";
        }
        #endregion

        #region Start and stop
        public void Start()
        {
            this.listener = new TcpListener(IPAddress.Loopback, this.Port);
            this.listener.Start();
            this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            new Thread(this.AcceptLoop) { IsBackground = true, Name = "TalkServer accept" }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
            List<Session> all;
            lock (this.sessions)
            {
                all = new List<Session>(this.sessions);
            }
            foreach (Session session in all)
            {
                session.Close();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Session session = new Session(client);
                lock (this.sessions)
                {
                    this.sessions.Add(session);
                }
                new Thread(() => this.Serve(session)) { IsBackground = true, Name = "TalkServer session" }.Start();
            }
        }
        #endregion

        #region Sessions
        private void Serve(Session session)
        {
            try
            {
                Packet first = Packet.ReadFrom(session.Stream);
                if (first != null && first.Kind == PacketKind.QueryBeforeLogin)
                {
                    Func<string, string> handler = Find(this.queryBeforeLoginHandlers, first.InformationType);
                    session.Write(new Packet { Kind = PacketKind.QueryBeforeLoginReply, Text = handler == null ? null : handler(first.Text) });
                }
                else if (first != null && first.Kind == PacketKind.Logon && this.Logon(session, first))
                {
                    this.OnUserOnline(session.UserID);
                    Packet packet;
                    while ((packet = Packet.ReadFrom(session.Stream)) != null)
                    {
                        this.OnPacket(session, packet);
                    }
                }
            }
            catch (Exception)
            {
                // the connection ended
            }
            this.EndSession(session);
        }

        /// <summary>
        /// Answers the logon; true when the session is now the user's online session.
        /// </summary>
        private bool Logon(Session session, Packet logon)
        {
            if (logon.SourceUserID == RegisterUserID)
            {
                session.Write(new Packet { Kind = PacketKind.LogonReply, Result = 1, Text = this.Register(logon.Text ?? string.Empty) });
                return false;
            }
            UserData user;
            if (!this.Users.TryGetValue(logon.SourceUserID ?? string.Empty, out user) && !Regex.IsMatch(logon.Text ?? string.Empty, "^[0-9A-Fa-f]{32}$"))
            {
                session.Write(new Packet { Kind = PacketKind.LogonReply, Result = 1, Text = this.SendRegisterSmsCode(logon.SourceUserID) });
                return false;
            }
            if (user == null || user.PasswordMD5 != logon.Text)
            {
                session.Write(new Packet { Kind = PacketKind.LogonReply, Result = 1, Text = "用户名或密码错误" });
                return false;
            }
            if (user.Disabled)
            {
                session.Write(new Packet { Kind = PacketKind.LogonReply, Result = 2 });
                return false;
            }
            JObject options = (JObject)this.Data.Options.DeepClone();
            options["IsAdmin"] = user.IsAdmin;
            lock (this.deliveryLocker)
            {
                if (this.onlineSessions.ContainsKey(user.UserID))
                {
                    session.Write(new Packet { Kind = PacketKind.LogonReply, Result = 3 });
                    return false;
                }
                session.UserID = user.UserID;
                session.ClientType = logon.ClientType;
                session.Write(new Packet { Kind = PacketKind.LogonReply, Result = 0, Text = options.ToString(Formatting.None) });
                this.onlineSessions[user.UserID] = session;
                List<Packet> waiting;
                if (this.offlineMessages.TryGetValue(user.UserID, out waiting))
                {
                    this.offlineMessages.Remove(user.UserID);
                    foreach (Packet packet in waiting)
                    {
                        session.Write(packet);
                    }
                }
            }
            return true;
        }

        private void OnPacket(Session session, Packet packet)
        {
            if (packet.Kind == PacketKind.Query)
            {
                Packet reply = new Packet { Kind = PacketKind.QueryReply, RequestID = packet.RequestID };
                QueryHandler handler = Find(this.queryHandlers, packet.InformationType);
                try
                {
                    if (handler == null)
                    {
                        throw new NotSupportedException("The server has no handler for query type " + packet.InformationType + ".");
                    }
                    reply.Body = handler(session.UserID, session.ClientType, packet.Body);
                }
                catch (Exception ex)
                {
                    reply.Result = 1;
                    reply.Text = ex.Message;
                }
                session.Write(reply);
            }
            else if (packet.Kind == PacketKind.Information)
            {
                if (packet.DestUserID == null || NetServer.IsServerUser(packet.DestUserID))
                {
                    InformationHandler handler = Find(this.informationHandlers, packet.InformationType);
                    if (handler != null)
                    {
                        handler(session.UserID, session.ClientType, packet.Body);
                    }
                }
                else
                {
                    this.KeepChatRecord(packet.InformationType, packet.Body);
                    this.Send(packet.DestUserID, packet.InformationType, packet.Body, session.UserID, session.ClientType);
                }
            }
        }

        private void EndSession(Session session)
        {
            session.Close();
            bool wentOffline = false;
            lock (this.deliveryLocker)
            {
                Session online;
                if (session.UserID != null && this.onlineSessions.TryGetValue(session.UserID, out online) && online == session)
                {
                    this.onlineSessions.Remove(session.UserID);
                    wentOffline = true;
                }
            }
            if (wentOffline)
            {
                this.OnUserOffline(session.UserID);
            }
            lock (this.sessions)
            {
                this.sessions.Remove(session);
            }
        }
        #endregion

        #region Delivery
        public bool IsOnline(string userID)
        {
            lock (this.deliveryLocker)
            {
                return this.onlineSessions.ContainsKey(userID);
            }
        }

        public List<string> GetOnlineUsers()
        {
            lock (this.deliveryLocker)
            {
                return new List<string>(this.onlineSessions.Keys);
            }
        }

        /// <summary>
        /// A one-way message to a user: written to the online user at once, otherwise kept until the user's next logon.
        /// An empty sourceUserID means the server sent it. Unknown users get nothing.
        /// </summary>
        public void Send(string destUserID, int informationType, byte[] info, string sourceUserID = "", ClientType sourceClientType = ClientType.PC)
        {
            if (!this.Users.ContainsKey(destUserID))
            {
                return;
            }
            Packet packet = new Packet { Kind = PacketKind.Information, SourceUserID = sourceUserID, DestUserID = destUserID, InformationType = informationType, ClientType = sourceClientType, Body = info };
            lock (this.deliveryLocker)
            {
                Session session;
                if (this.onlineSessions.TryGetValue(destUserID, out session))
                {
                    try
                    {
                        session.Write(packet);
                        return;
                    }
                    catch (Exception)
                    {
                        // the session is ending: keep the message for the next logon
                        session.Close();
                        this.onlineSessions.Remove(destUserID);
                    }
                }
                List<Packet> waiting;
                if (!this.offlineMessages.TryGetValue(destUserID, out waiting))
                {
                    waiting = new List<Packet>();
                    this.offlineMessages[destUserID] = waiting;
                }
                waiting.Add(packet);
            }
        }

        /// <summary>
        /// Puts an online user off line (his friends are told); the client raises BasicOutter.BeingKickedOut and does not reconnect.
        /// </summary>
        public void KickOut(string userID)
        {
            Session session;
            lock (this.deliveryLocker)
            {
                if (!this.onlineSessions.TryGetValue(userID, out session))
                {
                    return;
                }
                this.onlineSessions.Remove(userID);
                try
                {
                    session.Write(new Packet { Kind = PacketKind.KickedOut });
                }
                catch (Exception)
                {
                    // already gone
                }
            }
            session.Close();
            this.OnUserOffline(userID);
        }
        #endregion

        private class Session
        {
            public readonly TcpClient Client;
            public readonly NetworkStream Stream;
            public string UserID;
            public ClientType ClientType;

            public Session(TcpClient client)
            {
                this.Client = client;
                this.Stream = client.GetStream();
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
