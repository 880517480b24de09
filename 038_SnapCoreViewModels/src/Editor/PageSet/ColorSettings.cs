/*
 * Two symbol color options with localized display names: one is drawn from an image resource named
 * in its base call, and the other derives from the no-color option.
 */
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using SkiaSharp;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class DiverseColor : ImageColor
    {
        /// <summary>
        /// The base constructor receives the image file name that represents this option in the
        /// color picker.
        /// </summary>
        public DiverseColor()
            :base("diverse_color.emf") { }

        public override string Name => Strings.AutoDiverseSymbolColor;
    }

    public class PassthruColor : NoColor
    {
        public override string Name => Strings.NoSymbolColor;
    }
}
