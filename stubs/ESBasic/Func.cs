// Stand-in for ESBasic (the maker's closed library): the generic function delegate with one argument.
namespace ESBasic
{
    public delegate TResult Func<T, TResult>(T arg);
}
