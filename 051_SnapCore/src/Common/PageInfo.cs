using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Snap.Core.EntityModel;
using Snap.Core.Services;

using Briteza.LanguageModel;

namespace Snap.Core.Common
{
    public static class PageDrmExtensions
    {
        #region Fields

        private static Snap.Core.ProductManagement.Snap.ISnapProductManager _productManager;

        #endregion

        #region Methods

        public static Task<PageProductInfo> GetProductInfo(this Page page)
            => page.Metadata.GetProductInfo(page.UniqueId);

        /// <summary>
        /// The checks run in a fixed order. A bad signature reports Tampered even for pre-release
        /// metadata. Both of these early results carry a null Product, and only a later check reads
        /// the bundled set.
        /// </summary>
        public static async Task<PageProductInfo> GetProductInfo(this PageMetadata pageMetadata, Guid pageId)
        {            
            if (!pageMetadata.IsSignatureValid(pageId))
                return new PageProductInfo(null, PageDrmStatus.Tampered);

            if (pageMetadata.IsPreReleaseMetadata())
                return new PageProductInfo(null, PageDrmStatus.PreRelease);

            var bundleSetService = Ioc.CoreIoc.Provider.Resolve<IBundledPageSetService>();
            var bundledPageSet = bundleSetService.GetBundledPageSet(pageMetadata.ContentIdentifier).Metadata;
            // Missing bundle metadata or a missing required product is cast from 0.
            var product = (ProductManagement.Snap.SnapProduct)(bundledPageSet?.RequiredProduct ?? 0);

            if (product != ProductManagement.Snap.SnapProduct.None)
            {                
                // Resolved on first need and kept in a static field, so every later call reuses
                // the same manager.
                _productManager ??= Ioc.CoreIoc.Provider.Resolve<ProductManagement.Snap.ISnapProductManager>();                
                if (!await _productManager.IsProductEnabledAsync(product))
                    return new PageProductInfo(product, PageDrmStatus.NotLicensed); // Check license
            }


            // Reached when no product is required or the required one is enabled. Product is then
            // non-null, even when it is None.
            return new PageProductInfo(product, PageDrmStatus.ValidLicense); // Yep Ok!
        }

        #endregion
    }

    /// <summary>
    /// Product is null only for Tampered and PreRelease results.
    /// </summary>
    public struct PageProductInfo
    {
        public PageProductInfo(ProductManagement.Snap.SnapProduct? product, PageDrmStatus drmStatus)
        {
            Product = product;
            DrmStatus = drmStatus;
        }

        #region Properties

        public ProductManagement.Snap.SnapProduct? Product { get; }

        public PageDrmStatus DrmStatus { get; }

        #endregion
    }


    /// <summary>
    /// Equality and hash code depend only on PageUniqueId. Changing the id while the instance sits
    /// in a hash set or dictionary makes it unfindable there.
    /// </summary>
    public class PageInfo : INotifyPropertyChanged
    {
        #region Fields

        private readonly IPageSet _pageSet;
        private IColorReplacementInfoProvider _imageColorProvider;
        private Guid _pageUniqueId;
        private string _pageTitle;
        private DateTime _accessedAt;
        private int _librarySymbolId;
        private int _pageSetImageId;
        private int _symbolColorDataId;
        private string _serializedSymbolPersonColors;
        private DateTime _timestamp;
        private string _language;
        private PageMetadata _metadata;
        private PageType _pageType;

        #endregion

        #region Constructor

        public PageInfo(IPageSet pageSet)
        {
            _pageSet = pageSet;
        }

        /// <summary>
        /// Assigns through the setters. Values equal to the field defaults raise nothing, and
        /// nobody can be subscribed yet anyway.
        /// </summary>
        public PageInfo(Page page)
            : this(page.PageSet)
        {
            PageUniqueId = page.UniqueId;
            PageTitle = page.Title;
            LibrarySymbolId = page.LibrarySymbolId;
            PageSetImageId = page.PageSetImageId;
            Timestamp = page.Timestamp;
            Metadata = page.Metadata;
            Language = page.Language;
            PageType = page.PageType;
            SymbolColorDataId = page.SymbolColorDataId;
            SerializedSymbolPersonColors = page.SerializedSymbolPersonColors;
        }

        /// <summary>
        /// PageTitle is taken from the source's PageName. A fallback name built from PageType and
        /// Language therefore becomes a fixed title in the copy, and later Language or PageType
        /// changes no longer alter it. The color provider is not copied; the copy builds its own on
        /// first use.
        /// </summary>
        public PageInfo(PageInfo other)
            : this(other._pageSet)
        {
            PageUniqueId = other.PageUniqueId;
            PageTitle = other.PageName;
            AccessedAt = other.AccessedAt;
            LibrarySymbolId = other.LibrarySymbolId;
            PageSetImageId = other.PageSetImageId;
            Timestamp = other.Timestamp;
            Metadata = other.Metadata;
            Language = other.Language;
            PageType = other.PageType;
            SymbolColorDataId = other.SymbolColorDataId;
            SerializedSymbolPersonColors = other.SerializedSymbolPersonColors;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Built on first read from the current color id and serialized colors, then kept for later
        /// reads until either changes.
        /// </summary>
        private IColorReplacementInfoProvider ImageColorProvider
        {
            get
            {
                return _imageColorProvider ??= new SqlDataImageColorProvider(_pageSet,
                    SymbolColorDataId,
                    SerializedSymbolPersonColors);
            }
        }

        public Guid PageUniqueId
        {
            get { return _pageUniqueId; }
            set
            {
                if (_pageUniqueId == value)
                    return;

                _pageUniqueId = value;

                // Dependent names are raised before the property's own name. PageName, PageImage
                // and ImageColorProvider are computed and have no setters of their own.
                OnPropertyChanged(nameof(PageName));
                OnPropertyChanged(nameof(PageUniqueId));
            }
        }

        /// <summary>
        /// Title of the page in the current language. 
        /// </summary>
        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                // Ordinal comparison; two nulls count as equal and raise nothing.
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                    return;

                _pageTitle = value;

                OnPropertyChanged(nameof(PageName));
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        public DateTime AccessedAt
        {
            get { return _accessedAt; }
            set
            {
                // DateTime equality compares ticks only, so a value differing just in Kind raises
                // nothing.
                if (DateTime.Equals(_accessedAt, value))
                    return;

                _accessedAt = value;
                OnPropertyChanged(nameof(AccessedAt));
            }
        }

        public int LibrarySymbolId
        {
            get { return _librarySymbolId; }
            set
            {
                if (_librarySymbolId == value)
                    return;

                _librarySymbolId = value;

                OnPropertyChanged(nameof(PageImage));
                OnPropertyChanged(nameof(LibrarySymbolId));
            }
        }

        public int PageSetImageId
        {
            get { return _pageSetImageId; }
            set
            {
                if (_pageSetImageId == value)
                    return;

                _pageSetImageId = value;

                OnPropertyChanged(nameof(PageImage));
                OnPropertyChanged(nameof(PageSetImageId));
            }
        }

        public int SymbolColorDataId
        {
            get { return _symbolColorDataId; }
            set
            {
                if (_symbolColorDataId == value)
                    return;

                _symbolColorDataId = value;
                _imageColorProvider = null;

                OnPropertyChanged(nameof(ImageColorProvider));
                OnPropertyChanged(nameof(PageImage));
                OnPropertyChanged(nameof(SymbolColorDataId));
            }
        }

        public string SerializedSymbolPersonColors
        {
            get { return _serializedSymbolPersonColors; }
            set
            {
                if (string.Equals(_serializedSymbolPersonColors, value, StringComparison.Ordinal))
                    return;

                _serializedSymbolPersonColors = value;
                _imageColorProvider = null;

                OnPropertyChanged(nameof(ImageColorProvider));
                OnPropertyChanged(nameof(PageImage));
                OnPropertyChanged(nameof(SerializedSymbolPersonColors));
            }
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                if (DateTime.Equals(_timestamp, value))
                    return;

                _timestamp = value;

                OnPropertyChanged(nameof(Timestamp));
            }
        }

        public string Language
        {
            get { return _language; }
            set
            {
                if (string.Equals(_language, value, StringComparison.Ordinal))
                    return;

                _language = value;

                OnPropertyChanged(nameof(PageName));
                OnPropertyChanged(nameof(Language));
            }
        }

        public PageMetadata Metadata
        {
            get { return _metadata; }
            set
            {
                // Uses PageMetadata's own Equals when it overrides it, otherwise reference
                // equality.
                if (object.Equals(_metadata, value))
                    return;

                _metadata = value;
                OnPropertyChanged(nameof(Metadata));
            }
        }

        public PageType PageType
        {
            get { return _pageType; }
            set
            {
                if (_pageType == value)
                    return;

                _pageType = value;

                OnPropertyChanged(nameof(PageName));
                OnPropertyChanged(nameof(PageType));
            }
        }

        /// <summary>
        ///     Gets the name of this Snap.
        /// </summary>
        /// <value>
        /// The page name.
        /// </value>
        public string PageName
        {
            get { 
                // The page name is determined as follows:
                // 1. If PageTitle has been set, it trumps everything.
                // 2. Otherwise take page type + language. We don't access page set createTasks to figure out a proper title
                //    because if right after a language switch lots of Snaps are instantiated then the querying the page set
                //    is slow, and can even hit an exception trying to read the unloaded data bundle. Also, regarding the Null 
                //    check: While in theory the language should never be null, there have been reports about it happening
                //    in practice, so we use a safeguard fallback here to prevent a crash of the title bar control while we 
                //    try to figure out where this comes from.
                if (!string.IsNullOrEmpty(PageTitle))
                    return PageTitle;

                // The default Guid format is 36 characters, so taking 6 never throws. With
                // Language "de-DE" the result is "{PageType} de-DE". An empty Language is not
                // null, so it leaves a trailing space instead of the id prefix.
                return $"{PageType} {Language ?? PageUniqueId.ToString().Substring(0, 6)}";
            }
        }

        public IBritezaImage PageImage
        {
            get
            {
                // Not cached: every read asks the page set again with the current ids.
                return _pageSet.GetImage(PageSetImageId, LibrarySymbolId, ImageColorProvider);
            }
        }

        /// <summary>
        /// Create a string from the Snap so that the <seealso cref="TitlebarControl"/> knows what to display.  The <seealso cref="ToString()"/> method must be overriden for the <seealso cref="TitlebarControl"/> to function as it will display the <seealso cref="ToString()"/> result
        /// </summary>
        /// <returns>A string that uniquely identifies the Snap</returns>
        public override string ToString()
        {
            return this.PageName;
        }

        /// <summary>
        /// Check if a Snap is inherited from our general Snap object class, then compare both to see if they are the same
        /// </summary>
        /// <param name="obj">The Snap to compare to</param>
        /// <returns>If the Page is the same or not</returns>
        public override bool Equals(object obj)
        {
            // Instances of derived types with the same id also compare equal.
            var snap = obj as PageInfo;
            if (snap == null)
                return false;
            return this.PageUniqueId == snap.PageUniqueId;
        }

        /// <summary>
        /// Ensure that a Page must have a hashcode override
        /// </summary>
        /// <returns>A hashcode of the Uniqueness Id for this Page</returns>
        public override int GetHashCode()
        {
            // Must stay in step with Equals, which also uses only PageUniqueId.
            return this.PageUniqueId.GetHashCode();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional reads the handler once, so an unsubscribe between the check and
            // the call cannot cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
