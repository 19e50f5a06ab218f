// Stands for a string table whose text is not in the project: each entry returns its key as text.
namespace EvteMex
{
    internal static class EvteMexResource
    {
        public static string Ray_WriteFileLog_UpdateGroupChatBox
        {
            get { return "Ray_WriteFileLog_UpdateGroupChatBox"; }
        }

        public static string TitleFileTransfer
        {
            get { return "TitleFileTransfer"; }
        }

        public static string ClearingUploadFile
        {
            get { return "ClearingUploadFile"; }
        }

        public static string OfflineFolderTip
        {
            get { return "OfflineFolderTip"; }
        }
    }
}
