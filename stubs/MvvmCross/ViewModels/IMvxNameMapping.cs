// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Maps one type name to another, such as a view name to its view model name.
    /// </summary>
    public interface IMvxNameMapping
    {
        string Map(string inputName);
    }
}
