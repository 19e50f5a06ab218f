namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 文件传送的状态。
    /// </summary>
    public enum FileTransState
    {
        NotStart = 0,
        Trasnfering,
        Completed,
        Cancelled,
        Disruptted,
        Paused,
        NetworkError,
        Refused,
        None,
        Waiting,
        Failed,
        DownLoaded,
        HttpDownload_Disruptted,
        DownloadOrSaveOtherPlaceOrDisruptted
    }
}
