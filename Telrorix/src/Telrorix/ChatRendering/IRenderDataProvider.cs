namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 渲染所需数据的提供者（由使用者实现）。图片对象的类型须与所用的 ISysRender 相符。
    /// </summary>
    public interface IRenderDataProvider
    {
        string GetSpeakerDisplayName(string speakerID);

        string GetUserName(string userID);

        object GetUserHeadImage(string userID);

        object GetImageOfFileType(string fileExtendName);

        string GetFilePathToSave(string fileName);

        object GetImageOfSendFailed();

        object GetImageOfVideoCall();

        object GetImageOfAudioCall();
    }
}
