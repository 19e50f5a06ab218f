// Stand-in for ESFramework (the maker's closed library): an observable progress (an upload, a download).
using ESBasic;

namespace ESFramework
{
    public enum ProgressState
    {
        NotStart = 0,
        Progressing,
        Completed,
        Disrupted
    }

    public interface IProgressObserverable
    {
        event CbGeneric<IProgressObserverable> Started;
        event CbGeneric<IProgressObserverable, ulong, ulong> Progressed;
        event CbGeneric<IProgressObserverable> Completed;
        event CbGeneric<IProgressObserverable> Disrupted;

        ProgressState ProgressState { get; }
    }
}
