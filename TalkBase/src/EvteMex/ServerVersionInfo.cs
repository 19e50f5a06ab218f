namespace EvteMex
{
    /// <summary>
    /// 登录前查询到的服务端版本（JSON），与客户端的 SystemToken 比较。
    /// </summary>
    public class ServerVersionInfo
    {
        public string Version { get; set; }
    }
}
