/*
 * Holds one reusable PropertyChangedEventArgs for each property that ButtonElementViewModel
 * announces, so raising a change allocates no new event args. PropertyName is read-only, so a
 * single static instance can serve every raise from every button. Each string is a literal and
 * must match the property's name exactly. Listeners and bindings compare it as text, so a rename
 * that leaves the literal behind stops their updates without a build error.
 */
using System.ComponentModel;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// The change notifications <see cref="ButtonElementViewModel"/> raises, one shared instance per property.
    /// </summary>
    internal static class ButtonElementViewModelKeys
    {
        /// <summary>
        /// Fields stay in ordinal alphabetical order of their names; for example,
        /// ModeStateIndicatorImage sorts before ModelFontFamily because uppercase S comes before
        /// lowercase l.
        /// </summary>
        public static readonly PropertyChangedEventArgs AccessibilityState = new PropertyChangedEventArgs("AccessibilityState");
        public static readonly PropertyChangedEventArgs BackgroundColor = new PropertyChangedEventArgs("BackgroundColor");
        public static readonly PropertyChangedEventArgs BorderColor = new PropertyChangedEventArgs("BorderColor");
        public static readonly PropertyChangedEventArgs BorderThickness = new PropertyChangedEventArgs("BorderThickness");
        public static readonly PropertyChangedEventArgs ButtonLanguageModel = new PropertyChangedEventArgs("ButtonLanguageModel");
        /// <summary>
        /// ButtonModeStateDelegate and ButtonModeStateDelegateOwner are separate notifications;
        /// raising one leaves listeners of the other unaware of any change.
        /// </summary>
        public static readonly PropertyChangedEventArgs ButtonModeStateDelegate = new PropertyChangedEventArgs("ButtonModeStateDelegate");
        public static readonly PropertyChangedEventArgs ButtonModeStateDelegateOwner = new PropertyChangedEventArgs("ButtonModeStateDelegateOwner");
        public static readonly PropertyChangedEventArgs ButtonStyle = new PropertyChangedEventArgs("ButtonStyle");
        public static readonly PropertyChangedEventArgs ButtonVisibilityState = new PropertyChangedEventArgs("ButtonVisibilityState");
        public static readonly PropertyChangedEventArgs CommandFlags = new PropertyChangedEventArgs("CommandFlags");
        /// <summary>
        /// Each field's value equals its own field name, for example CustomDwellTime carries
        /// "CustomDwellTime", so the field to raise is picked by the property it announces.
        /// </summary>
        public static readonly PropertyChangedEventArgs CustomDwellTime = new PropertyChangedEventArgs("CustomDwellTime");
        public static readonly PropertyChangedEventArgs Disabled = new PropertyChangedEventArgs("Disabled");
        public static readonly PropertyChangedEventArgs FontKey = new PropertyChangedEventArgs("FontKey");
        public static readonly PropertyChangedEventArgs FontPointSize = new PropertyChangedEventArgs("FontPointSize");
        public static readonly PropertyChangedEventArgs FontRatio = new PropertyChangedEventArgs("FontRatio");
        public static readonly PropertyChangedEventArgs FontStyle = new PropertyChangedEventArgs("FontStyle");
        public static readonly PropertyChangedEventArgs GrammarIsRightToLeft = new PropertyChangedEventArgs("GrammarIsRightToLeft");
        /// <summary>
        /// GridElementVisible and ButtonVisibilityState are distinct names; a listener watching one
        /// is not notified by the other.
        /// </summary>
        public static readonly PropertyChangedEventArgs GridElementVisible = new PropertyChangedEventArgs("GridElementVisible");
        public static readonly PropertyChangedEventArgs HasCornerTab = new PropertyChangedEventArgs("HasCornerTab");
        public static readonly PropertyChangedEventArgs IndicatorImage = new PropertyChangedEventArgs("IndicatorImage");
        /// <summary>
        /// IsSymbolIdVisible and PowerUserIsSymbolIdVisible are separate entries, so a view that
        /// depends on both must handle both names.
        /// </summary>
        public static readonly PropertyChangedEventArgs IsSymbolIdVisible = new PropertyChangedEventArgs("IsSymbolIdVisible");
        public static readonly PropertyChangedEventArgs LabelColor = new PropertyChangedEventArgs("LabelColor");
        public static readonly PropertyChangedEventArgs LinkIndicatorStyle = new PropertyChangedEventArgs("LinkIndicatorStyle");
        public static readonly PropertyChangedEventArgs ModeStateIndicatorImage = new PropertyChangedEventArgs("ModeStateIndicatorImage");
        /// <summary>
        /// The Model-prefixed names differ from FontStyle, LinkIndicatorStyle and SmartSymLayout;
        /// raising ModelFontStyle does not count as a FontStyle change.
        /// </summary>
        public static readonly PropertyChangedEventArgs ModelFontFamily = new PropertyChangedEventArgs("ModelFontFamily");
        public static readonly PropertyChangedEventArgs ModelFontSize = new PropertyChangedEventArgs("ModelFontSize");
        public static readonly PropertyChangedEventArgs ModelFontStyle = new PropertyChangedEventArgs("ModelFontStyle");
        public static readonly PropertyChangedEventArgs ModelLinkIndicatorStyle = new PropertyChangedEventArgs("ModelLinkIndicatorStyle");
        public static readonly PropertyChangedEventArgs ModelSmartSymLayout = new PropertyChangedEventArgs("ModelSmartSymLayout");
        /// <summary>
        /// The PageSetDefault group mirrors the Model group field for field (FontFamily, FontSize,
        /// FontStyle, LinkIndicatorStyle, SmartSymLayout) but carries its own names.
        /// </summary>
        public static readonly PropertyChangedEventArgs PageSetDefaultFontFamily = new PropertyChangedEventArgs("PageSetDefaultFontFamily");
        public static readonly PropertyChangedEventArgs PageSetDefaultFontSize = new PropertyChangedEventArgs("PageSetDefaultFontSize");
        public static readonly PropertyChangedEventArgs PageSetDefaultFontStyle = new PropertyChangedEventArgs("PageSetDefaultFontStyle");
        public static readonly PropertyChangedEventArgs PageSetDefaultLinkIndicatorStyle = new PropertyChangedEventArgs("PageSetDefaultLinkIndicatorStyle");
        public static readonly PropertyChangedEventArgs PageSetDefaultSmartSymLayout = new PropertyChangedEventArgs("PageSetDefaultSmartSymLayout");
        public static readonly PropertyChangedEventArgs PageSetLinkIndicatorCornerTabColor = new PropertyChangedEventArgs("PageSetLinkIndicatorCornerTabColor");
        /// <summary>
        /// PageSetShowModelingUsageCount, PageSetShowUsageCount and UsageCount are three separate
        /// notifications.
        /// </summary>
        public static readonly PropertyChangedEventArgs PageSetShowModelingUsageCount = new PropertyChangedEventArgs("PageSetShowModelingUsageCount");
        public static readonly PropertyChangedEventArgs PageSetShowUsageCount = new PropertyChangedEventArgs("PageSetShowUsageCount");
        public static readonly PropertyChangedEventArgs PowerUserIsSymbolIdVisible = new PropertyChangedEventArgs("PowerUserIsSymbolIdVisible");
        public static readonly PropertyChangedEventArgs SmartSymLayout = new PropertyChangedEventArgs("SmartSymLayout");
        public static readonly PropertyChangedEventArgs UsageCount = new PropertyChangedEventArgs("UsageCount");
        /// <summary>
        /// Adding a property notification means adding a field here with the same literal as the
        /// property name. An empty or null name would instead tell listeners that every property
        /// changed.
        /// </summary>
        public static readonly PropertyChangedEventArgs WillChangeScreen = new PropertyChangedEventArgs("WillChangeScreen");
    }
}
