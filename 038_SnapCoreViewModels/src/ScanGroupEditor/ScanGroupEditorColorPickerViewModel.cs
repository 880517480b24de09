/*
 * Edits a BritezaColor property, named by string on an owner object, and offers the scan group
 * palette registered in ScanGroupEditorColors.Instance as the choices.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.ScanGroupEditor;

public class ScanGroupEditorColorPickerViewModel : PropertyViewModel<BritezaColor>
{
    public ScanGroupEditorColorPickerViewModel(object ownerInstance, string colorPropertyName)
        : base(ownerInstance, colorPropertyName)
    {
    }

    public IEnumerable<BritezaColor> Colors => ScanGroupEditorColors.Instance.Colors;
}
