/*
 * Gathers a bundled page set's metadata through a fluent builder, and PageSetInfo pairs such
 * metadata with a page set descriptor. A PageSetMetadataBuilder starts from a content identifier.
 * Typed through its interfaces, the chain runs DisplayName, then FullDisplayName, then Languages,
 * each returning the next interface, before the builder's own setters and Build are reached. Every
 * setter returns the same builder, and Build passes all collected values to the
 * BundledPageSetMetadata constructor in one call.
 */
using Snap.Core.EntityModel;
using System.Collections.Generic;
using Briteza.Access;
using Snap.Core.Common;
using Snap.Core.ProductManagement.Snap;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Read-only pairing of metadata and descriptor; Empty holds null in both, the same values a
    /// default PageSetInfo has.
    /// </summary>
    public struct PageSetInfo
    {
        public PageSetInfo(BundledPageSetMetadata metadata, IPageSetDescriptor descriptor)
        {
            Metadata = metadata;
            Descriptor = descriptor;
        }

        public BundledPageSetMetadata Metadata { get; }
        public IPageSetDescriptor Descriptor { get; }
        public static readonly PageSetInfo Empty = new PageSetInfo(null, null);
    }

    internal sealed class PageSetMetadataBuilder : IRequiresDisplayName, IAcceptsFullDisplayName, IRequiresLanguages
    {
        /// <summary>
        /// Set only by the constructor and passed first to Build; the builder itself never checks
        /// it for null or empty.
        /// </summary>
        private readonly string _contentIdentifier;

        private string _displayNameKey;
        private PageSetCategory _category;
        private UserCommunicationType _communicationType;
        private string[] _languages;
        private PageSetSymbolType _symbolType;
        private List<System.Guid> _symbolSetIds;
        private List<AccessMethodType> _accessMethods;
        private IEnumerable<GridDimension> _gridDimensions;
        private PageSetSpeakingGender _gender;
        private SnapProduct _requiredProduct;
        private SnapProduct _recommendedProduct;
        private List<System.Action<UserSettings, IGlobalSettings>> _settings;
        private string _fullDisplayNameKey;
        private bool _isHighContrast;

        public PageSetMetadataBuilder(string contentIdentifier)
        {
            _contentIdentifier = contentIdentifier;
        }

        IAcceptsFullDisplayName IRequiresDisplayName.DisplayName(string key)
        {
            _displayNameKey = key;
            return this;
        }

        IRequiresLanguages IAcceptsFullDisplayName.FullDisplayName(string key)
        {
            _fullDisplayNameKey = key;
            return this;
        }

        PageSetMetadataBuilder IRequiresLanguages.Languages(params string[] codes)
        {
            // Keeps the array it is given; with params, a call with no codes stores an empty
            // array, not null.
            _languages = codes;
            return this;
        }

        public PageSetMetadataBuilder Category(PageSetCategory category)
        {
            _category = category;
            return this;
        }

        public PageSetMetadataBuilder CommunicationType(UserCommunicationType type)
        {
            _communicationType = type;
            return this;
        }

        public PageSetMetadataBuilder SymbolType(PageSetSymbolType type)
        {
            _symbolType = type;
            return this;
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls add ids in call order. The list is
        /// created on the first call, so even a call with no ids makes Build receive an empty list
        /// instead of null.
        /// </summary>
        public PageSetMetadataBuilder RecommendedSymbolSets(params System.Guid[] ids)
        {
            if (_symbolSetIds == null)
            {
                _symbolSetIds = new List<System.Guid>();
            }

            _symbolSetIds.AddRange(ids);
            return this;
        }

        public PageSetMetadataBuilder AccessMethods(params AccessMethodType[] methods)
        {
            if (_accessMethods == null)
            {
                _accessMethods = new List<AccessMethodType>();
            }

            _accessMethods.AddRange(methods);
            return this;
        }

        public PageSetMetadataBuilder GridDimensions(IEnumerable<GridDimension> dims)
        {
            // Unlike the appending setters, this replaces any earlier dimensions with the sequence
            // as given.
            _gridDimensions = dims;
            return this;
        }

        public PageSetMetadataBuilder Gender(PageSetSpeakingGender gender)
        {
            _gender = gender;
            return this;
        }

        public PageSetMetadataBuilder RequiredProduct(SnapProduct product)
        {
            _requiredProduct = product;
            return this;
        }

        public PageSetMetadataBuilder RecommendedProduct(SnapProduct product)
        {
            _recommendedProduct = product;
            return this;
        }

        public PageSetMetadataBuilder Settings(params System.Action<UserSettings, IGlobalSettings>[] settings)
        {
            if (_settings == null)
            {
                _settings = new List<System.Action<UserSettings, IGlobalSettings>>();
            }

            // The actions are only collected here; the builder never invokes them itself, it just
            // passes the list to Build.
            _settings.AddRange(settings);
            return this;
        }

        public PageSetMetadataBuilder HighContrast()
        {
            _isHighContrast = true;
            return this;
        }

        /// <summary>
        /// Any setter never called leaves its field at the type's default: null for the keys,
        /// languages, lists and dimensions, and false for high contrast. Build can be called more
        /// than once and passes the same list instances each time.
        /// </summary>
        public BundledPageSetMetadata Build()
        {
            return new BundledPageSetMetadata(_contentIdentifier, _displayNameKey, _category, _communicationType, _languages, _symbolType, _symbolSetIds, _accessMethods, _gridDimensions, _gender, _requiredProduct, _recommendedProduct, _settings, _fullDisplayNameKey, _isHighContrast);
        }
    }
}
