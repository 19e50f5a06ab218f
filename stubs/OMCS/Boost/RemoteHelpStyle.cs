// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the way a remote help session is run.
namespace OMCS.Boost
{
    /// <summary>
    /// 远程协助的方式。调用方只传递该值，未命名任何取值。
    /// </summary>
    public enum RemoteHelpStyle
    {
    }
}
