using System;
using System.IO;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.Rapid;

namespace TalkBase.Client
{
    /// <summary>
    /// 客户端的资源中心：全局缓存、发出操作的 ClientOutter、处理收到信息的 TalkBaseHandler、本地聊天记录。
    /// 登录前构造（TalkBaseHandler 交给引擎），登录后以 Initialize 加载。
    /// </summary>
    public class ResourceCenter<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        /// <summary>
        /// 本地聊天记录的文件名（在用户目录下）。
        /// </summary>
        private const string ChatRecordFileName = "ChatRecord.db";

        private static readonly LanguageResourceTable languageResource = new LanguageResourceTable();
        private static readonly NoticeTypes noticeTypes = new NoticeTypes();

        private readonly ServerLink link = new ServerLink();
        private readonly BaseGlobalCache<TUser, TGroup, TOrg> clientGlobalCache;
        private readonly ClientOutter<TUser, TGroup, TOrg> clientOutter;
        private readonly TalkBaseHandler<TUser, TGroup, TOrg> talkBaseHandler;
        private readonly ResourceManager<TUser, TGroup, TOrg> resourceManager;
        private SqliteChatRecordPersister2 localChatRecordPersister;
        private string currentUserID;
        private string userFolder;

        public ResourceCenter()
        {
            this.clientGlobalCache = new BaseGlobalCache<TUser, TGroup, TOrg>(this.link);
            this.clientOutter = new ClientOutter<TUser, TGroup, TOrg>(this, this.link);
            this.talkBaseHandler = new TalkBaseHandler<TUser, TGroup, TOrg>(this);
            this.resourceManager = new ResourceManager<TUser, TGroup, TOrg>(this);
        }

        /// <summary>
        /// 登录成功后调用：打开用户目录下的本地聊天记录，取敏感词，从服务器加载缓存，然后触发 ClientGlobalCache.BatchLoadCompleted。
        /// </summary>
        public void Initialize(IRapidPassiveEngine engine, string userFolder)
        {
            this.link.Engine = engine;
            this.currentUserID = engine.CurrentUserID;
            this.userFolder = userFolder;
            Directory.CreateDirectory(userFolder);
            this.localChatRecordPersister = new SqliteChatRecordPersister2(this.ChatRecordFile);
            this.clientOutter.LoadSensitiveWords();
            this.clientGlobalCache.Initialize(userFolder);
        }

        public BaseGlobalCache<TUser, TGroup, TOrg> ClientGlobalCache
        {
            get { return this.clientGlobalCache; }
        }

        public ClientOutter<TUser, TGroup, TOrg> ClientOutter
        {
            get { return this.clientOutter; }
        }

        public TalkBaseHandler<TUser, TGroup, TOrg> TalkBaseHandler
        {
            get { return this.talkBaseHandler; }
        }

        public ResourceManager<TUser, TGroup, TOrg> ResourceManager
        {
            get { return this.resourceManager; }
        }

        public ISqliteChatRecordPersister LocalChatRecordPersister
        {
            get { return this.localChatRecordPersister; }
        }

        public ISqliteChatRecordPersister ChatMessageRecordPersister
        {
            get { return this.localChatRecordPersister; }
        }

        public IChatRecordGetter ChatRecordGetter
        {
            get { return this.localChatRecordPersister; }
        }

        public IRapidPassiveEngine RapidPassiveEngine
        {
            get { return this.link.Engine; }
        }

        /// <summary>
        /// 当前用户的数据目录（本地聊天记录、收到的图片与语音）。
        /// </summary>
        public string UserFolder
        {
            get { return this.userFolder; }
        }

        /// <summary>
        /// 本地聊天记录的文件。
        /// </summary>
        internal string ChatRecordFile
        {
            get { return Path.Combine(this.userFolder, ChatRecordFileName); }
        }

        public string CurrentUserID
        {
            get { return this.currentUserID; }
        }

        public string UserID
        {
            get { return this.currentUserID; }
        }

        public TUser CurrentUser
        {
            get { return this.clientGlobalCache.CurrentUser; }
        }

        public TUser LocalUser
        {
            get { return this.clientGlobalCache.CurrentUser; }
        }

        public bool Connected
        {
            get { return this.link.Engine != null && this.link.Engine.Connected; }
        }

        public bool IsOnline
        {
            get { return this.Connected; }
        }

        public ClientType CurrentClientType
        {
            get { return this.link.Engine == null ? ClientType.PC : this.link.Engine.CurrentClientType; }
        }

        public IAgileLogger Logger
        {
            get { return this.link.Engine == null ? null : this.link.Engine.Logger; }
        }

        /// <summary>
        /// 各种通知对应的信息类型。
        /// </summary>
        public NoticeTypes NoticeType
        {
            get { return noticeTypes; }
        }

        /// <summary>
        /// 1 为已连接到服务器（可以向服务器查询），0 为未连接。
        /// </summary>
        public int NetType
        {
            get { return this.Connected ? 1 : 0; }
        }

        public static LanguageResourceTable LanguageResource
        {
            get { return languageResource; }
        }

        /// <summary>
        /// 把错误记入日志（没有日志器时忽略）。
        /// </summary>
        public void RaiseError(string errorInfo, string where, ErrorLevel level)
        {
            IAgileLogger logger = this.Logger;
            if (logger != null)
            {
                logger.Log(new Exception(errorInfo), where, level);
            }
        }
    }
}
