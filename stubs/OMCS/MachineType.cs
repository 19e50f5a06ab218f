// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the kind of machine a device belongs to.
namespace OMCS
{
    /// <summary>
    /// 设备所在机器的类型。默认值 0 为电脑（调用方未命名）。
    /// </summary>
    public enum MachineType
    {
        MobilePhone = 1,
        Pad = 2
    }
}
