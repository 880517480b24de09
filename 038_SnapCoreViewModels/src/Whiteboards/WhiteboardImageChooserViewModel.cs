/*
 * Adapts the shared image chooser for whiteboards: it loads the camera, folder and cancel icons
 * from the resource service and, after the base class localizes, replaces the camera and library
 * pick labels.
 */
using System;
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Whiteboards;

public class WhiteboardImageChooserViewModel : ImageChooserViewModel
{
	public WhiteboardImageChooserViewModel(Action<ModalResult> resultAction, BritezaSize maxSize, CultureInfo localizationCulture)
		: base(resultAction, maxSize, localizationCulture)
    {
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        CameraImage = resourceService.GetImage(@"whiteboard_add_image.emf");
        FolderImage = resourceService.GetImage(@"whiteboard_file_image.emf");
        CancelImage = resourceService.GetImage(@"x_dark.emf");
    }

	public IBritezaImage CameraImage { get; }
	public IBritezaImage FolderImage { get; }
	public IBritezaImage CancelImage { get; }

    public override void Localize()
	{
		// Base labels are set first, so the two whiteboard-specific labels below overwrite any
		// base values.
		base.Localize();

		PickCameraLabel = Localizer.Instance.Localize("TakeAPhotoTitle", _localizationCulture);
        PickLibraryLabel = Localizer.Instance.Localize("PickAPhotoTitle", _localizationCulture);
    }
}
