/*
 * Holds the fixed descriptive data for a bundled page set, such as naming keys, category, language
 * codes, symbol type and recommendations, and applies its optional settings actions to a user's
 * settings. The constructor replaces null recommendation lists and settings actions with empty
 * sequences, so consumers can enumerate them without null checks; OrderedLanguageCodes and the
 * string keys are stored as given. Most properties are virtual, so subclasses can override any of
 * them except SymbolType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ProductManagement.Snap;
using Briteza.Access;

namespace Snap.Core.Services.Impl
{
    public class BundledPageSetMetadata
    {
        /// <summary>
        /// Each action receives the user and global settings to change; none are run until
        /// SetRecommendedSettings is called.
        /// </summary>
        private readonly IEnumerable<Action<UserSettings, IGlobalSettings>> _customSettingsSetters;

        /// <summary>
        /// Products default to SnapProduct.Unknown and speaking gender to Unspecified when not
        /// supplied.
        /// </summary>
        public BundledPageSetMetadata(string contentIdentifier, string displayNameKey, PageSetCategory category, UserCommunicationType communicationType, string[] orderedLanguageCodes, PageSetSymbolType symbolType, IEnumerable<Guid> recommendedSymbolSetIds = null, IEnumerable<AccessMethodType> recommendedAccessMethods = null, IEnumerable<GridDimension> recommendedGridDimensions = null, PageSetSpeakingGender speakingGender = PageSetSpeakingGender.Unspecified, SnapProduct requiredProduct = SnapProduct.Unknown, SnapProduct recommendedProduct = SnapProduct.Unknown, IEnumerable<Action<UserSettings, IGlobalSettings>> customSettings = null, string fullDisplayNameKey = null, bool isHighContrast = false)
        {
            ContentIdentifier = contentIdentifier;
            DisplayNameKey = displayNameKey;
            FullDisplayNameKey = fullDisplayNameKey;
            Category = category;
            CommunicationType = communicationType;
            OrderedLanguageCodes = orderedLanguageCodes;
            SymbolType = symbolType;
            RecommendedSymbolSetIds = recommendedSymbolSetIds ?? Enumerable.Empty<Guid>();
            RecommendedAccessMethods = recommendedAccessMethods ?? Enumerable.Empty<AccessMethodType>();
            RecommendedGridDimensions = recommendedGridDimensions ?? Enumerable.Empty<GridDimension>();
            SpeakingGender = speakingGender;
            RequiredProduct = requiredProduct;
            RecommendedProduct = recommendedProduct;
            _customSettingsSetters = customSettings ?? Enumerable.Empty<Action<UserSettings, IGlobalSettings>>();
            IsHighContrast = isHighContrast;
        }

        public virtual string ContentIdentifier { get; }

        public virtual string DisplayNameKey { get; }

        public virtual string FullDisplayNameKey { get; }

        public virtual PageSetCategory Category { get; }

        public virtual UserCommunicationType CommunicationType { get; }

        public virtual string[] OrderedLanguageCodes { get; }

        public PageSetSymbolType SymbolType { get; }

        public virtual IEnumerable<Guid> RecommendedSymbolSetIds { get; }

        public virtual IEnumerable<AccessMethodType> RecommendedAccessMethods { get; }

        public virtual IEnumerable<GridDimension> RecommendedGridDimensions { get; }

        public virtual PageSetSpeakingGender SpeakingGender { get; }

        public virtual SnapProduct RequiredProduct { get; }

        public virtual SnapProduct RecommendedProduct { get; }

        public virtual bool IsHighContrast { get; }

        /// <summary>
        /// Runs the supplied setters in order, so a later setter can overwrite a value set by an
        /// earlier one; with no custom settings it does nothing.
        /// </summary>
        public virtual void SetRecommendedSettings(UserSettings userSettings, IGlobalSettings globalSettings)
        {
            foreach (var setter in _customSettingsSetters)
            {
                setter(userSettings, globalSettings);
            }
        }
    }
}
