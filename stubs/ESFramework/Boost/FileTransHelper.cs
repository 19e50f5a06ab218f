// Stand-in for ESFramework (the maker's closed library): the tip shown when a file transfer is interrupted.
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;

namespace ESFramework.Boost
{
    public static class FileTransHelper
    {
        public static string GetTipMessage4FileTransDisruptted(bool isSender, FileTransDisrupttedType type, bool isOfflineCanceled)
        {
            return isOfflineCanceled ? "已转为离线发送" : FileTransferingHelper.GetDescription4DisrupttedType(type, isSender);
        }

        public static string GetTipMessage4FileTransDisruptted(string projectName, bool isSender, FileTransDisrupttedType type, bool isOfflineCanceled)
        {
            return "文件" + projectName + "：" + GetTipMessage4FileTransDisruptted(isSender, type, isOfflineCanceled);
        }
    }
}
