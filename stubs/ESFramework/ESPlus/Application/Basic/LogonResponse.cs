// Stand-in for ESPlus (the maker's closed library): the server's answer to a logon.
namespace ESPlus.Application.Basic
{
    /// <summary>
    /// The numbers are what the client checks: 0 success, 1 failed (FailureCause is the message), 2 account disabled, 3 already logged on.
    /// </summary>
    public enum LogonResult
    {
        Succeed = 0,
        Failed = 1,
        HadBeenDisabled = 2,
        HadLoggedOn = 3
    }

    public class LogonResponse
    {
        internal LogonResponse(LogonResult logonResult, string failureCause)
        {
            this.LogonResult = logonResult;
            this.FailureCause = failureCause;
        }

        public LogonResult LogonResult { get; private set; }

        /// <summary>
        /// On success the server's options (JSON); otherwise the cause, or the answer to a registration.
        /// </summary>
        public string FailureCause { get; private set; }
    }
}
