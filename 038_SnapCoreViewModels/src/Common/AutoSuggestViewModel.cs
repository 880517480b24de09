/*
 * Backs a text box with a suggestion list whose content comes from the delegate passed to the
 * constructor. Each edit of UserInput notifies the delegate, refreshes the suggestions without
 * waiting for the result, and shows the list again. Submitting with empty input either fetches all
 * suggestions or hides the open list; submitting with text tries to add it. A successful add
 * clears the input, and that clearing starts another suggestion refresh. ShowSuggestions is a
 * derived value, so both setters it depends on raise its change notice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Utilities;

namespace Snap.Core.ViewModels.Common;

public class AutoSuggestViewModel : SnapViewModelBase
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AutoSuggestViewModel>>();
    private readonly IAutoSuggestDelegate _callback;
    private string _userInput;


    public AutoSuggestViewModel(IAutoSuggestDelegate callback)
    {
        _callback = callback;
        SubmitQueryCommand = new MvxAsyncCommand(HandleSubmit);
        AddCommand = new MvxAsyncCommand<string>(TryAdd);
    }

    /// <summary>
    /// Every assignment, even of the same value, raises the change, notifies the delegate and
    /// queries suggestions again.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public string UserInput
    {
        get => _userInput;
        set
        {
            _userInput = value;
            RaisePropertyChanged(() => UserInput);
            _callback.OnUserInputChanged(value);
            // The query is not awaited; when its result arrives, the list is replaced on the main
            // thread.
            UpdateAutoSuggestions().FireAndForget(_logger);
            TemporarilyHideSuggestions = false;
        }
    }

    public IReadOnlyList<string> Suggestions
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // ShowSuggestions reads this list, so it has to be re-announced whenever the list
            // changes.
            RaisePropertyChanged(() => ShowSuggestions);
            RaisePropertyChanged(() => Suggestions);
        }
    }

    public bool ShowSuggestions => Suggestions is { Count: > 0 } && !TemporarilyHideSuggestions;

    public bool TemporarilyHideSuggestions
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ShowSuggestions);
            RaisePropertyChanged(() => TemporarilyHideSuggestions);
        }
    }

    public IMvxCommand SubmitQueryCommand
    {
        get;
    }

    public IMvxCommand<string> AddCommand
    {
        get;
    }

    /// <summary>
    /// With empty input, the first submit fetches all suggestions, or shows them again if they were
    /// hidden; a later submit while they are showing hides them. With any text, submit acts like
    /// AddCommand.
    /// </summary>
    private async Task HandleSubmit()
    {
        if (string.IsNullOrEmpty(UserInput))
        {
            // If there are no suggestions or they are hidden, get all the suggestions
            if (Suggestions is not { Count: > 0 } || TemporarilyHideSuggestions)
            {
                TemporarilyHideSuggestions = false;

                var suggestions = await _callback.GetAllSuggestionsAsync();
                InvokeOnMainThread(() =>
                {
                    Suggestions = suggestions?.ToList();
                });
            }
            else
            {
                // If the suggestion box is open and the user hasn't typed anything just hide the suggestions from view
                TemporarilyHideSuggestions = true;
            }
        }
        else
        {
            await TryAdd(UserInput);
        }
    }

    private async Task UpdateAutoSuggestions()
    {
        var suggestions = await _callback.GetUpdatedSuggestionsAsync(UserInput);
        InvokeOnMainThread(() => { Suggestions = suggestions?.ToList(); });
    }

    /// <summary>
    /// Null or empty input is ignored. The input is cleared only when the delegate reports that the
    /// item was added.
    /// </summary>
    private async Task TryAdd(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return;
        }

        if (await _callback.TryAddItemAsync(input))
        {
            InvokeOnMainThread(() =>
            {
                UserInput = null;
            });
        }
    }
}
