// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Localization
{
    /// <summary>
    /// A source of localized texts by key, as bound through MvxLanguageConverter.
    /// </summary>
    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
    }
}
