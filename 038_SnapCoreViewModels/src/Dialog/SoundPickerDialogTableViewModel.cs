/*
 * Backs the sound picker's table. It is a property view model over the owner's property named at
 * construction, holding the list of sound items and a checkmark image.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Dialog;

public class SoundPickerDialogTableViewModel : PropertyViewModel<SoundPickerItem>
{
    public SoundPickerDialogTableViewModel(object ownerInstance, string propertyName, List<SoundPickerItem> soundPickerItems)
        : base(ownerInstance, propertyName)
    {
        SoundPickerItems = soundPickerItems;
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        // The image is loaded once, when the table view model is constructed.
        CheckmarkImage = resourceService.GetImage("checkmark_teal.emf");
    }

    public IEnumerable<SoundPickerItem> SoundPickerItems { get; }
    public IBritezaImage CheckmarkImage { get; }
}
