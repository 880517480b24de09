/*
 * Loads an image resource and computes a square rectangle that anchors it near the bottom-right
 * corner of the proposed bounds. The image service is resolved through the IoC provider when the
 * instance is created.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.Services;
using Snap.Core.Ioc;
using System;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content
{
    public class ScanningUpLevelViewModel
    {
        readonly IResourceService _resourceService =  CoreIoc.Provider.Resolve<IResourceService>();
        public ScanningUpLevelViewModel(BritezaAccessRect proposedBounds)
        {
            Image = _resourceService.GetImage("ScanningUpLevel.emf");
            // The side is half the shorter dimension, but at least 50; for example, 80x60 bounds
            // give 30, which is raised to 50.
            var suggestedSize = Math.Min(proposedBounds.Width, proposedBounds.Height) * 0.5f;
            var finalSize = Math.Max(suggestedSize, 50);
            Bounds = new BritezaRect(proposedBounds.Right - suggestedSize - 5,
                proposedBounds.Bottom - suggestedSize - 5, finalSize, finalSize);
        }

        public IBritezaImage Image { get; }
        public BritezaRect Bounds { get; }
    }
}
