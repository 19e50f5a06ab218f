// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: connect results and disconnect causes.
using ESBasic;

namespace OMCS.Passive
{
    /// <summary>
    /// 连接设备的结果。调用方两种写法都用：Succeed 与 Success 同值。
    /// </summary>
    public enum ConnectResult
    {
        Succeed = 0,
        Success = 0,
        [EnumDescription("没有可用的音视频设备")]
        NoDevice = 1
    }

    /// <summary>
    /// 连接器断开的原因。
    /// </summary>
    public enum ConnectorDisconnectedType
    {
        PassiveDisconnect,
        GuestActiveDisconnect
    }
}
