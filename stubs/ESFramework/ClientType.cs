// Stand-in for ESFramework (the maker's closed library): the kinds of client device.
namespace ESFramework
{
    public enum ClientType
    {
        PC = 0,
        Windows,
        OSX,
        Linux,
        iPhone,
        Android
    }
}
