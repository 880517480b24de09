/*
 * Holds a pre-processed package's source path, state, pages and conflicts, a page language fixup
 * map, and destination and temporary page sets, and resolves conflicts singly or all at once by
 * mine or theirs; it is disposable.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.Services
{
    public interface IPackagePreProcessingInfo : IDisposable
    {
        string SourceFilePath { get; }
        PackageImportState State { get; }
        IReadOnlyList<PageInfo> Pages { get; }
        IReadOnlyList<IPageConflict> Conflicts { get; }
        IReadOnlyDictionary<PageInfo, string> PageLanguageFixupMap { get; }
        IPageSet DestinationPageSet { get; }
        IPageSet TemporaryPackagePageSet { get; }

        void ResolveConflictUsingMine(IPageConflict conflict);
        void ResolveConflictUsingTheirs(IPageConflict conflict);
        void ResolveAllConflictsUsingMine();
        void ResolveAllConflictsUsingTheirs();
    }
}
