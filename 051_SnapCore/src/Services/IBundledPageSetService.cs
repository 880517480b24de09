using System;
using System.Collections.Generic;
using Snap.Core.Services.Impl;

namespace Snap.Core.Services
{
    /// <summary>
    /// The page sets shipped with the program: their catalogue, which are on disk and which the
    /// user's products license.
    /// </summary>
    public interface IBundledPageSetService
    {
        IReadOnlyList<BundledPageSetMetadata> GetBundledPageSetMetadata();

        PageSetInfo GetBundledPageSet(string contentIdentifier);

        IEnumerable<PageSetInfo> GetBundledPageSets();

        IEnumerable<PageSetInfo> GetLicensedBundledPageSets();

        IEnumerable<Guid> GetRelevantSymbolSetIds(string contentIdentifier);

        string[] GetLanguageCodes(string contentIdentifier);

        bool IsLicensed(BundledPageSetMetadata metadata, bool checkRecommendedProduct);

        bool IsBundledPageSet(IPageSetDescriptor descriptor);
    }
}
