using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Atlas.Interfaces;
using Briteza.LanguageModel.Core;
using Briteza.SenseModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Gives the player engine the app's symbols: the symbol the page language's model finds for a
    /// word among the user's symbol libraries, in the user's library order and within safe search,
    /// as the message window finds one.
    /// </summary>
    public sealed class SnapAtlasLanguageModel : IBritezaAtlasLanguageModel
    {
        readonly IUser _user;
        readonly ILanguageModel _languageModel;
        readonly ISymbolService _symbolService;
        readonly SenseModel _senseModel;

        public SnapAtlasLanguageModel(IUser user, ILanguageModel languageModel)
        {
            _user = user;
            _languageModel = languageModel;
            _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
            _senseModel = CoreIoc.Provider.Resolve<SenseModel>();
        }

        /// <summary>
        /// 0 when no symbol is found.
        /// </summary>
        public int GetSymbolIdForWord(string word)
        {
            bool safeSearch = _user.Settings.SafeSearch;
            IReadOnlyList<SymbolSetProperties> libraries = _symbolService.LibrariesInstalled(_user.Settings.PreferredLibraryOrder);
            object symbolId = _languageModel.GetSymbolForWord<object>(word, Array.Empty<IWordToken>(),
                senseId => _symbolService.OrderSymbolsByLib(_senseModel.GetRelatedSymbolIdsForSenseId(senseId), libraries),
                (id, excludeTagsRegex) => _symbolService.SymbolExists(id, safeSearch, excludeTagsRegex) ? (object)id : null,
                null,
                text => _symbolService.SearchIds(text, _languageModel.CultureInfo, libraries, Enumerable.Empty<Tag>(), safeSearch));
            return symbolId as int? ?? 0;
        }

        public byte[] GetSymbolImage(int librarySymbolId) => _symbolService.GetSymbolImage(librarySymbolId)?.Data;

        public bool HasSymbol(int librarySymbolId) => _symbolService.SymbolExists(librarySymbolId, false);
    }
}
