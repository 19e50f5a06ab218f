// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the member name source of a multi-party chat.
namespace OMCS.Boost.MultiChat
{
    public interface IMemberNameGetter
    {
    }
}
