using Briteza.LanguageModel.Core;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// The language model provider of page sets opened without a user (PageSet.LanguageModelProvider):
    /// it hands each request to the current user, read at the time of the request. Without a
    /// current user it returns null.
    /// </summary>
    internal sealed class CurrentUserLanguageModelProvider : ILanguageModelProvider
    {
        private readonly IUserService _userService;

        public CurrentUserLanguageModelProvider(IUserService userService)
        {
            _userService = userService;
        }

        public ILanguageModel GetLanguageModel(string requestedLocale)
        {
            return _userService.CurrentUser?.GetLanguageModel(requestedLocale);
        }
    }
}
