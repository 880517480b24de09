/*
 * Defines the kinds of IColorInfo entries a color picker can list. ImageColor and its subtype
 * NoColor are backed by an image resource, NewColor is a placeholder entry, and ConcreteColor
 * wraps a real BritezaColor. Each kind implements Equals(IColorInfo) with its own rule: NoColor
 * and NewColor match any instance of the same type, ImageColor compares the image identifier and
 * name, and ConcreteColor compares ARGB and display name.
 */
using System;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Common
{
    public abstract class ImageColor : IColorInfo
    {
        private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        protected ImageColor(IBritezaImage image)
        {
            Image = image;
        }

        /// <summary>
        /// The field initializer has already resolved _resourceService when this body runs.
        /// </summary>
        protected ImageColor(string imageResourceName)
        {
            Image = _resourceService.GetImage(imageResourceName);
        }

        public IBritezaImage Image { get; }

        public abstract string Name { get; }

        /// <summary>
        /// Both identifier and name are compared ordinally, and both images must be non-null
        /// because Identifier is read without a check.
        /// </summary>
        public virtual bool Equals(IColorInfo other)
        {
            return other is ImageColor colorInfo &&
                   Image.Identifier.Equals(colorInfo.Image.Identifier, StringComparison.Ordinal) &&
                   Name.Equals(colorInfo.Name, StringComparison.Ordinal);
        }
    }

    public class NoColor : ImageColor
    {
        private readonly string _nameKey;

        public NoColor()
            : this(null)
        {
        }

        public NoColor(string nameKey)
            : base("TransparentColor.emf")
        {
            _nameKey = nameKey;
        }

        /// <summary>
        /// Without a key the entry shows Strings.Clear; otherwise the key is localized on every
        /// read, so the name follows language changes.
        /// </summary>
        public override string Name => _nameKey == null
                                           ? Strings.Clear
                                           : _nameKey.Localize();

        /// <summary>
        /// Any NoColor equals any other NoColor, whatever its key, which lets pickers treat
        /// differently named no-color entries as the same choice.
        /// </summary>
        public override bool Equals(IColorInfo other)
        {
            return other is NoColor;
        }
    }

    public class NewColor : IColorInfo
    {
        public string Name { get; } = Strings.NewColor;

        public bool Equals(IColorInfo other)
        {
            return other is NewColor;
        }
    }

    public class ConcreteColor : IColorInfo
    {
        private readonly string _name;

        public ConcreteColor(BritezaColor color)
            : this(color, null)
        {
        }

        public ConcreteColor(BritezaColor color, string name)
        {
            Color = color;
            _name = name;
        }

        public BritezaColor Color { get; }

        /// <summary>
        /// When no name was given, the name is derived by converting the color to text each time it
        /// is read.
        /// </summary>
        public string Name => _name ?? BritezaColorToStringValueConverter.Convert(Color);

        /// <summary>
        /// Entries with the same ARGB but different names are unequal, for example a named custom
        /// color and an unnamed color of the same value.
        /// </summary>
        public bool Equals(IColorInfo other)
        {
            return other is ConcreteColor concrete &&
                   Color.ARGB == concrete.Color.ARGB &&
                   Name.Equals(concrete.Name, StringComparison.Ordinal);
        }
    }
}
