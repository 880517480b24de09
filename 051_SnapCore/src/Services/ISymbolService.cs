/*
 * Declares the symbol library contract: events for installed, composite-installed and uninstalled
 * symbol sets; existence checks, image lookup, label search and library ordering by int symbol id;
 * tag listing; and adding, updating, removing and listing installed libraries keyed by Guid.
 * Existence checks take excludeExplicit and an optional exclusion tag regex, while search takes a
 * culture, a library order, filter tags, excludeExplicit and a cancellation token. GetRandom hands
 * back both an image and a label through out parameters.
 */
using Snap.Core.LanguageModel.Impl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Snap.Core.Services
{
    public interface ISymbolService
    {
        event OnSymbolSetInstalled SymbolSetInstalled;
        event OnCompositeSymbolSetInstalled CompositeSymbolSetInstalled;
        event OnSymbolSetUninstalled SymbolSetUninstalled;

        bool DontEmbed(int symbolId);
        bool SymbolExists(int librarySymbolId, bool excludeExplicit, string excludeTagsRegex = null);
        bool SymbolExists(int librarySymbolId, IEnumerable<Tag> enabledFilterTags, bool excludeExplicit, string excludeTagsRegex = null);
        ILibrarySymbolImage GetSymbolImage(int librarysymbolId);
        IEnumerable<int> SearchIds(string labelQuery, CultureInfo searchLanguage, IReadOnlyList<SymbolSetProperties> orderByReference, IEnumerable<Tag> enabledFilterTags, bool excludeExplicit, CancellationToken ct = default(CancellationToken));
        IEnumerable<int> OrderSymbolsByLib(IEnumerable<int> symbolIds, IReadOnlyList<SymbolSetProperties> orderByReference, string excludeTagRegex=null);
        IEnumerable<Tag> GetAllTags();
        IReadOnlyList<SymbolSetProperties> LibrariesInstalled(IEnumerable<Guid> preferredLibraryOrder=null);
        SymbolSetProperties GetPropertiesForLibrary(Guid libraryGuid);
        bool AddOrUpdateLibrary(Guid libraryGuid, string symbolSetPath, string extractionPath=null);
        bool RemoveLibrary(SymbolSetProperties symbolSetProperties, bool deleteFile=true);
        void GetRandom(out ILibrarySymbolImage librarySymbolImage, out string label);
    }

}
