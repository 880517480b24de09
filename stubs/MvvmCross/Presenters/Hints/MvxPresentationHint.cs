// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Presenters.Hints
{
    /// <summary>
    /// A request to change how views are presented; the program's dispatcher answers none.
    /// </summary>
    public class MvxPresentationHint
    {
    }
}
