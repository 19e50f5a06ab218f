// Stands for the UI string tables (UIHelper, VideoChatResource, Messages) whose text is not in the project: each lookup returns its id or name as text.
namespace EvteMex.Controls
{
    static class UIHelper
    {
        public static string GetMsg(int id)
        {
            return id.ToString();
        }
    }

    /// <summary>
    /// 文件消息框上的按钮与状态文字。各值互不相同，OrayFileBox2 以其比较状态。
    /// </summary>
    static class VideoChatResource
    {
        public static string agreedRec { get { return nameof(agreedRec); } }
        public static string cancel { get { return nameof(cancel); } }
        public static string open { get { return nameof(open); } }
        public static string proj_cancelled { get { return nameof(proj_cancelled); } }
        public static string proj_completed { get { return nameof(proj_completed); } }
        public static string receive { get { return nameof(receive); } }
        public static string received { get { return nameof(received); } }
        public static string received_timeout { get { return nameof(received_timeout); } }
        public static string reject { get { return nameof(reject); } }
        public static string saveCopyAs { get { return nameof(saveCopyAs); } }
    }

    static class Messages
    {
        public static string Msg_ChatMessageRecordNotExist { get { return nameof(Msg_ChatMessageRecordNotExist); } }
        public static string Msg_FileNotExists { get { return nameof(Msg_FileNotExists); } }
        public static string Msg_MessageReceived { get { return nameof(Msg_MessageReceived); } }
        public static string Msg_ReceivedFileExpired { get { return nameof(Msg_ReceivedFileExpired); } }
        public static string Msg_RechatRecoverinExists { get { return nameof(Msg_RechatRecoverinExists); } }
        public static string Msg_SaveCopiedFileError { get { return nameof(Msg_SaveCopiedFileError); } }
    }
}
