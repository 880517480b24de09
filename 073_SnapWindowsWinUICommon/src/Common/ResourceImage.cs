using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.Common
{
    /// <summary>
    /// An image of the resource service's, named in XAML where a page's resources give an
    /// IBritezaImage (as CheckMark does). It is looked up by name on first use, after the
    /// service is registered.
    /// </summary>
    public sealed class ResourceImage : IBritezaImage
    {
        private IBritezaImage _image;

        public string ImageName { get; set; }

        public byte[] Data => Image.Data;

        public string Identifier => Image.Identifier;

        private IBritezaImage Image => _image ??= CoreIoc.Provider.Resolve<IResourceService>().GetImage(ImageName);

        public IBritezaData DeepCopy() => Image.DeepCopy();
    }
}
