/*
 * Hands out one downloader per item-info type: the first Create call for a type builds a
 * DownloaderService and stores it, and later calls for that type return the stored instance.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Services.Impl;

namespace Snap.Core.Services
{
    public class DownloaderFactoryService : IDownloaderFactoryService
    {
        /// <summary>
        /// Keyed by the type argument itself, so Create&lt;A&gt; and Create&lt;B&gt; get separate
        /// downloaders.
        /// </summary>
        private readonly Dictionary<Type, IDownloaderService> _cache = new Dictionary<Type, IDownloaderService>();

        public IDownloaderService<TItemInfo> Create<TItemInfo>() where TItemInfo : IDownloadableItemInfo
        {
            IDownloaderService cachedValue;
            if (_cache.TryGetValue(typeof(TItemInfo), out cachedValue))
            {
                return cachedValue as IDownloaderService<TItemInfo>;
            }

            cachedValue = new DownloaderService<TItemInfo>();
            _cache[typeof(TItemInfo)] = cachedValue;

            return (IDownloaderService<TItemInfo>)cachedValue;
        }
    }
}
