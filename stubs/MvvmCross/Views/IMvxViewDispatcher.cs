// Replacement of MvvmCross written for this build from the program's calls.
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    /// <summary>
    /// The main-thread dispatcher that also shows view models; MvxSetup gets it from
    /// CreateViewDispatcher.
    /// </summary>
    public interface IMvxViewDispatcher : IMvxMainThreadAsyncDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);

        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}
