// Stand-in for ESPlus (the maker's closed library): the client engine that logs on to the server and carries custom information.
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;

namespace ESPlus.Rapid
{
    public partial interface IRapidPassiveEngine
    {
        string SystemToken { get; set; }

        IAgileLogger Logger { get; set; }

        bool SecurityLogEnabled { get; set; }

        /// <summary>
        /// Connects to serverIP:serverPort and logs on. On success the connection stays open and what arrives goes to customizeHandler;
        /// otherwise it is closed. A lost connection is re-established (ConnectionInterrupted, then RelogonCompleted).
        /// </summary>
        LogonResponse Initialize(string userID, string password, string serverIP, int serverPort, ICustomizeHandler customizeHandler);

        /// <summary>
        /// A one-off request to the server before logon (its own connection).
        /// </summary>
        string QueryBeforeLogin(string serverIP, int serverPort, int informationType, string message);

        string CurrentUserID { get; }

        ClientType CurrentClientType { get; }

        bool Connected { get; }

        ICustomizeOutter CustomizeOutter { get; }

        IBasicOutter BasicOutter { get; }

        void Close();

        event CbGeneric ConnectionInterrupted;

        event CbGeneric<LogonResponse> RelogonCompleted;
    }

    public static class RapidEngineFactory
    {
        public static IRapidPassiveEngine CreatePassiveEngine()
        {
            return new RapidPassiveEngine();
        }
    }
}
