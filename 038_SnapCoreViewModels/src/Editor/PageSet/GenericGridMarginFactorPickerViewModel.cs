/*
 * Exposes a float property of another object as a choice among the shared GridMarginFactorInfo
 * options, and relocalizes that option list before the base class refreshes its own text.
 */
using System.Collections.Generic;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet;

public class GenericGridMarginFactorPickerViewModel : LocalizablePropertyViewModel<float>
{
    public GenericGridMarginFactorPickerViewModel(
        object propertyObject,
        string gridMarginFactorProperty,
        string titleKey,
        string parentTitleKey)
        : base(propertyObject, gridMarginFactorProperty, titleKey, parentTitleKey)
    {
        Localize();
    }

    public IEnumerable<GridMarginFactorInfo> GridMarginFactors => GridMarginFactorInfo.GridMarginFactors;

    public override void Localize()
    {
        // The shared option list is localized first, so the change notification that follows gives
        // bindings the already translated entries.
        GridMarginFactorInfo.Localize();
        RaisePropertyChanged(nameof(GridMarginFactors));
        base.Localize();
    }
}
