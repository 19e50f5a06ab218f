// Stand-in for ESBasic (the maker's closed library): the generic callback delegates.
namespace ESBasic
{
    public delegate void CbGeneric();
    public delegate void CbGeneric<T1>(T1 a1);
    public delegate void CbGeneric<T1, T2>(T1 a1, T2 a2);
    public delegate void CbGeneric<T1, T2, T3>(T1 a1, T2 a2, T3 a3);
    public delegate void CbGeneric<T1, T2, T3, T4>(T1 a1, T2 a2, T3 a3, T4 a4);
    public delegate void CbSimple();
}
