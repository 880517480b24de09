// Replacement of MvvmCross written for this build from the program's calls.
using System;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Maps a view name to its view model name: the first given postfix the name ends with is
    /// dropped and "ViewModel" appended, so SettingsPage gives SettingsViewModel.
    /// </summary>
    public class MvxPostfixAwareViewToViewModelNameMapping : IMvxNameMapping
    {
        private readonly string[] _postfixes;

        public MvxPostfixAwareViewToViewModelNameMapping(params string[] postfixes)
        {
            _postfixes = postfixes ?? Array.Empty<string>();
        }

        public string Map(string inputName)
        {
            foreach (string postfix in _postfixes)
            {
                if (inputName.Length > postfix.Length && inputName.EndsWith(postfix, StringComparison.Ordinal))
                {
                    return inputName.Substring(0, inputName.Length - postfix.Length) + "ViewModel";
                }
            }

            return inputName + "ViewModel";
        }
    }
}
