// Stand-in for ESBasic (the maker's closed library): the logger interface and its levels.
using System;

namespace ESBasic.Loggers
{
    public enum ErrorLevel
    {
        Standard = 0,
        Middle,
        High,
        Serious,
        MustAttention,
        Error,
        Fatal
    }

    public interface IAgileLogger
    {
        void Log(Exception ex, string msg, ErrorLevel level);

        void LogWithTime(string msg);
    }
}
