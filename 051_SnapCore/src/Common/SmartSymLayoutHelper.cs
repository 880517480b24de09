/*
 * Lays out a control made of an optional text child and an optional image child, asking an
 * ISmartSymLayoutDelegate for content, sizes, spacing, alignment and the preferred layout. The
 * InternalLayout property reconciles the preferred layout with which content actually exists, and
 * the public methods switch on it. Measure splits the available space between text and image by
 * the delegate's ImageRatio and hands unused space from one child to the other. Arrange takes
 * those sizes and places both rects inside a container by alignment. Both first call
 * ValidateChildren, which adds or removes delegate children to match the current layout, tracked
 * in two flags.
 */
using System;
using System.Linq;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
    public class SmartSymLayoutHelper
    {
        private readonly ISmartSymLayoutDelegate _delegate;

        /// <summary>
        /// Lists the six layouts a caller can choose, in a fixed order; Empty is internal only and
        /// is not offered.
        /// </summary>
        public static readonly SmartSymLayout[] OrderedLayoutOptions =
        {
            SmartSymLayout.TextOnly,
            SmartSymLayout.ImageOnly,
            SmartSymLayout.TextTopImageBottom,
            SmartSymLayout.TextBottomImageTop,
            SmartSymLayout.TextLeftImageRight,
            SmartSymLayout.TextRightImageLeft
        };

        public SmartSymLayoutHelper(ISmartSymLayoutDelegate ssDelegate)
        {
            _delegate = ssDelegate;
        }

        #region Properties

        /// <summary>
        /// InternalLayout casts the delegate's SmartSymLayout straight to this type, so the two
        /// enums' numeric values must line up for the cast to mean the same layout; Empty marks
        /// that nothing is shown.
        /// </summary>
        private enum LayoutInternal
        {
            TextTopImageBottom = 0,
            TextBottomImageTop = 1,
            TextLeftImageRight = 2,
            TextRightImageLeft = 3,
            TextOnly = 4,
            ImageOnly = 5,
            Empty = 6
        }

        /// <summary>
        /// Chooses the layout to use from the preferred one and the content present. textOnly is
        /// false only when ImageOnly is preferred, and imageOnly is false only when TextOnly is
        /// preferred. With text alone the result is TextOnly unless ImageOnly was asked for, which
        /// gives Empty; with image alone it is ImageOnly unless TextOnly was asked for. Only when
        /// both exist is the preferred layout used as is.
        /// </summary>
        private LayoutInternal InternalLayout
        {
            get
            {
                SmartSymLayout desiredLayout = _delegate.SmartSymLayout;
                bool textOnly = desiredLayout != SmartSymLayout.ImageOnly;
                bool imageOnly = desiredLayout != SmartSymLayout.TextOnly;

                bool hasText = _delegate.HasText;
                bool hasImage = _delegate.HasImage;

                if (!hasText && !hasImage)
                    return LayoutInternal.Empty;

                // Example: TextOnly is preferred but only an image is present, so the result is
                // Empty and nothing is shown, rather than the image.
                if (!hasText)
                    return imageOnly ? LayoutInternal.ImageOnly : LayoutInternal.Empty;

                if (!hasImage)
                    return textOnly ? LayoutInternal.TextOnly : LayoutInternal.Empty;

                return (LayoutInternal) desiredLayout;
            }
        }

        #endregion

        /// <summary>
        /// Returns the total size of the laid-out content, and through the out parameters the size
        /// each child should take, which callers pass on to Arrange. A child the layout leaves out
        /// keeps a zero size, and the Empty layout returns a zero total.
        /// </summary>
        public BritezaSize Measure(BritezaSize availableSize, out BritezaSize textSize, out BritezaSize imageSize)
        {
            textSize = default(BritezaSize);
            imageSize = default(BritezaSize);
            ValidateChildren();

            BritezaSize finalSize = new BritezaSize(0, 0);

            switch (InternalLayout)
            {
                case LayoutInternal.TextTopImageBottom:
                case LayoutInternal.TextBottomImageTop:
                    {
                        // Spacing is taken off the height first, capped at that height, so the
                        // children share only what is left.
                        float spacing = CalcSpacing(availableSize.Height);
                        availableSize = new BritezaSize(availableSize.Width, availableSize.Height - spacing);

                        // Example: height 100 and spacing 10 leave 90; with ImageRatio 0.5 the
                        // image is offered 45 and the text the other 45.
                        BritezaSize imageAvailableSize = new BritezaSize(availableSize.Width, availableSize.Height*_delegate.ImageRatio);
                        BritezaSize textAvailableSize = new BritezaSize(availableSize.Width, availableSize.Height - imageAvailableSize.Height);

                        BritezaSize possibleTextSize = _delegate.MeasureText(textAvailableSize, out bool textLengthBound);

                        // Height the text did not use goes to the image: if the text measures 30
                        // of its 45, the image is offered 60 instead.
                        float freeTextHeight = textAvailableSize.Height - possibleTextSize.Height;
                        bool textOkay = DoubleExtensions.IsZero(freeTextHeight, 1e-06);
                        if (!textOkay)
                            imageAvailableSize = new BritezaSize(imageAvailableSize.Width, imageAvailableSize.Height + freeTextHeight);

                        BritezaSize possibleImageSize = _delegate.MeasureImage(imageAvailableSize);
                        float freeImageHeight = imageAvailableSize.Height - possibleImageSize.Height;
                        // Height the image leaves unused goes back to the text, but only if the
                        // text filled its space or the delegate reported it as length bound;
                        // otherwise the first text size stands. Continuing the example, an image
                        // of 50 out of 60 frees 10, and a length-bound text is measured again in
                        // 55.
                        if (!DoubleExtensions.IsZero(freeImageHeight, 1e-06) && (textOkay || textLengthBound))
                        {
                            textAvailableSize = new BritezaSize(textAvailableSize.Width, textAvailableSize.Height + freeImageHeight);
                            possibleTextSize = _delegate.MeasureText(textAvailableSize, out _);
                        }

                        textSize = possibleTextSize;
                        imageSize = possibleImageSize;
                        // The children stack vertically, so the width is that of the wider child
                        // and the height is both heights plus the spacing.
                        finalSize = new BritezaSize(Math.Max(textSize.Width, imageSize.Width),
                            textSize.Height + imageSize.Height + spacing);
                    }
                    break;
                case LayoutInternal.TextLeftImageRight:
                case LayoutInternal.TextRightImageLeft:
                    {
                        // Same scheme as the vertical case with width and height swapped: spacing
                        // comes off the width and ImageRatio splits the width.
                        float spacing = CalcSpacing(availableSize.Width);
                        availableSize = new BritezaSize(availableSize.Width - spacing, availableSize.Height);

                        BritezaSize imageAvailableSize = new BritezaSize(availableSize.Width*_delegate.ImageRatio, availableSize.Height);
                        BritezaSize textAvailableSize = new BritezaSize(availableSize.Width - imageAvailableSize.Width, availableSize.Height);

                        BritezaSize possibleTextSize = _delegate.MeasureText(textAvailableSize, out bool textLengthBound);

                        float freeTextWidth = textAvailableSize.Width - possibleTextSize.Width;
                        bool textOkay = DoubleExtensions.IsZero(freeTextWidth, 1e-06);
                        if (!textOkay)
                            imageAvailableSize = new BritezaSize(imageAvailableSize.Width + freeTextWidth, imageAvailableSize.Height);

                        BritezaSize possibleImageSize = _delegate.MeasureImage(imageAvailableSize);

                        float freeImageWidth = imageAvailableSize.Width - possibleImageSize.Width;
                        if (!DoubleExtensions.IsZero(freeImageWidth, 1e-06) && (textOkay || textLengthBound))
                        {
                            // The text is offered all the width the measured image did not take:
                            // 90 wide with a 40-wide image gives 50.
                            textAvailableSize = new BritezaSize(availableSize.Width - possibleImageSize.Width, textAvailableSize.Height);
                            possibleTextSize = _delegate.MeasureText(textAvailableSize, out _);
                        }

                        textSize = possibleTextSize;
                        imageSize = possibleImageSize;

                        // The children sit side by side, so the width adds both widths and the
                        // spacing, and the height is that of the taller child.
                        finalSize = new BritezaSize(textSize.Width + imageSize.Width + spacing,
                            Math.Max(textSize.Height, imageSize.Height));
                    }
                    break;
                case LayoutInternal.TextOnly:
                    textSize = _delegate.MeasureText(availableSize, out _);
                    finalSize = textSize;
                    break;
                case LayoutInternal.ImageOnly:
                    imageSize = _delegate.MeasureImage(availableSize);
                    finalSize = imageSize;
                    break;
            }

            return finalSize;
        }

        /// <summary>
        /// Places the children without returning the rects or which children are shown.
        /// </summary>
        public void Arrange(BritezaRect container, BritezaSize textSize, BritezaSize imageSize)
        {
            Arrange(container, textSize, imageSize, out _, out _, out _, out _);
        }

        /// <summary>
        /// Positions each shown child inside container using sizes from Measure and reports both
        /// rects through the out parameters; a child that is not shown keeps a default rect. Each
        /// size is first clamped to the container, so no child rect is larger than it.
        /// </summary>
        public void Arrange(BritezaRect container, BritezaSize textSize, BritezaSize imageSize, out bool hasText, out bool hasImage, out BritezaRect textRect, out BritezaRect imageRect)
        {
            ValidateChildren();
            EffectiveLayout(out hasText, out hasImage);
            imageRect = default(BritezaRect);
            textRect = default(BritezaRect);

            var internalLayout = InternalLayout;
            switch (internalLayout)
            {
                case LayoutInternal.TextTopImageBottom:
                case LayoutInternal.TextBottomImageTop:
                    {
                        float spacing = CalcSpacing(container.Height);

                        //the rect can not be bigger than container.
                        float textWidth = Math.Min(container.Width, textSize.Width);
                        float textHeight = Math.Min(container.Height, textSize.Height);
                        float imageWidth = Math.Min(container.Width, imageSize.Width);
                        float imageHeight = Math.Min(container.Height, imageSize.Height);

                        //figure out y
                        float textY;
                        float imageY;

                        // The pair is treated as one block of text height plus spacing plus image
                        // height and aligned vertically in the container; the second child starts
                        // below the first plus the spacing.
                        if (internalLayout == LayoutInternal.TextTopImageBottom)
                        {
                            textY = CalcYPosition(container, (textHeight + imageHeight + spacing));
                            imageY = textY + textHeight + spacing;
                        }
                        else
                        {
                            imageY = CalcYPosition(container, (textHeight + imageHeight + spacing));
                            textY = imageY + imageHeight + spacing;
                        }

                        //figure out x
                        float textX;
                        float imageX;

                        // The wider child is aligned horizontally in the container, and the
                        // narrower one is placed within the wider one's span by the delegate's
                        // relative placement, so the two stay lined up with each other.
                        if (imageWidth >= textWidth)
                        {
                            imageX = CalcXPosition(container, imageWidth);
                            textX = CalcRelativePosition(imageX, imageX + imageWidth, textWidth);
                        }
                        else // Text overflows
                        {
                            textX = CalcXPosition(container, textWidth);
                            imageX = CalcRelativePosition(textX, textX + textWidth, imageWidth);
                        }

                        textRect = new BritezaRect(textX, textY, textWidth, textHeight);
                        imageRect = new BritezaRect(imageX, imageY, imageWidth, imageHeight);

                        _delegate.PositionChild(SmartSymChild.Text, textRect);
                        _delegate.PositionChild(SmartSymChild.Image, imageRect);
                    }
                    break;
                case LayoutInternal.TextLeftImageRight:
                case LayoutInternal.TextRightImageLeft:
                    {
                        float spacing = CalcSpacing(container.Width);

                        //the rect can not be bigger than container.
                        float textWidth = Math.Min(container.Width, textSize.Width);
                        float textHeight = Math.Min(container.Height, textSize.Height);
                        float imageWidth = Math.Min(container.Width, imageSize.Width);
                        float imageHeight = Math.Min(container.Height, imageSize.Height);

                        //figure out x
                        float textX;
                        float imageX;

                        // Same as the vertical case with the axes swapped: the row of both widths
                        // plus spacing is aligned horizontally, and the shorter child is placed
                        // within the taller one's span.
                        if (internalLayout == LayoutInternal.TextLeftImageRight)
                        {
                            textX = CalcXPosition(container, (textWidth + imageWidth + spacing));
                            imageX = textX + textWidth + spacing;
                        }
                        else
                        {
                            imageX = CalcXPosition(container, (textWidth + imageWidth + spacing));
                            textX = imageX + imageWidth + spacing;
                        }

                        //figure out y
                        float textY;
                        float imageY;

                        if (imageHeight >= textHeight)
                        {
                            imageY = CalcYPosition(container, imageHeight);
                            textY = CalcRelativePosition(imageY, imageY + imageHeight, textHeight);
                        }
                        else
                        {
                            textY = CalcYPosition(container, textHeight);
                            imageY = CalcRelativePosition(textY, textY + textHeight, imageHeight);
                        }

                        textRect = new BritezaRect(textX, textY, textWidth, textHeight);
                        imageRect = new BritezaRect(imageX, imageY, imageWidth, imageHeight);

                        _delegate.PositionChild(SmartSymChild.Text, textRect);
                        _delegate.PositionChild(SmartSymChild.Image, imageRect);
                    }
                    break;
                case LayoutInternal.TextOnly:
                    {
                        float textWidth = Math.Min(container.Width, textSize.Width);
                        float textHeight = Math.Min(container.Height, textSize.Height);
                        float textX = CalcXPosition(container, textWidth);
                        float textY = CalcYPosition(container, textHeight);
                        textRect = new BritezaRect(textX, textY, textWidth, textHeight);
                        _delegate.PositionChild(SmartSymChild.Text, textRect);
                    }
                    break;
                case LayoutInternal.ImageOnly:
                    {
                        float imageWidth = Math.Min(container.Width, imageSize.Width);
                        float imageHeight = Math.Min(container.Height, imageSize.Height);
                        float imageX = CalcXPosition(container, imageWidth);
                        float imageY = CalcYPosition(container, imageHeight);
                        imageRect = new BritezaRect(imageX, imageY, imageWidth, imageHeight);
                        _delegate.PositionChild(SmartSymChild.Image, imageRect);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reports which children the current layout shows, from the same InternalLayout decision
        /// that Measure and Arrange use.
        /// </summary>
        public void EffectiveLayout(out bool hasText, out bool hasImage)
        {
            switch (InternalLayout)
            {
                case LayoutInternal.TextTopImageBottom:
                case LayoutInternal.TextBottomImageTop:
                case LayoutInternal.TextLeftImageRight:
                case LayoutInternal.TextRightImageLeft:
                    hasText = true;
                    hasImage = true;
                    break;
                case LayoutInternal.TextOnly:
                    hasText = true;
                    hasImage = false;
                    break;
                case LayoutInternal.ImageOnly:
                    hasText = false;
                    hasImage = true;
                    break;
                case LayoutInternal.Empty:
                default:
                    hasText = false;
                    hasImage = false;
                    break;
            }
        }

        #region Helper Methods

        /// <summary>
        /// Brings the delegate's children in line with the layout, calling AddRemoveChild with true
        /// to add and false to remove. The two flags remember what was already added, so a child is
        /// added or removed only when its state changes, not on every Measure or Arrange.
        /// </summary>
        private void ValidateChildren()
        {
            switch (InternalLayout)
            {
                case LayoutInternal.TextTopImageBottom:
                case LayoutInternal.TextBottomImageTop:
                case LayoutInternal.TextLeftImageRight:
                case LayoutInternal.TextRightImageLeft:
                    if (!_hasChildText)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Text, true);
                        _hasChildText = true;
                    }
                    if (!_hasChildImage)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Image, true);
                        _hasChildImage = true;
                    }
                    break;
                case LayoutInternal.TextOnly:
                    if (!_hasChildText)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Text, true);
                        _hasChildText = true;
                    }
                    if (_hasChildImage)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Image, false);
                        _hasChildImage = false;
                    }
                    break;
                case LayoutInternal.ImageOnly:
                    if (_hasChildText)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Text, false);
                        _hasChildText = false;
                    }
                    if (!_hasChildImage)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Image, true);
                        _hasChildImage = true;
                    }
                    break;
                case LayoutInternal.Empty:
                    if (_hasChildText)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Text, false);
                    }
                    if (_hasChildImage)
                    {
                        _delegate.AddRemoveChild(SmartSymChild.Image, false);
                    }
                    _hasChildText = false;
                    _hasChildImage = false;
                    break;
            }
        }

        /// <summary>
        /// Left edge for an element of the given width: flush right, centered, or at the
        /// container's left for Left and any other value. Example: container left 0 and width 100
        /// with a centered element of 40 gives 30.
        /// </summary>
        private float CalcXPosition(BritezaRect container, float elementWidth)
        {
            switch (_delegate.HorizontalAlignment)
            {
                case BritezaHorizontalAlignment.Right:
                    return container.Right - elementWidth;
                case BritezaHorizontalAlignment.Center:
                    return container.Left + (container.Width - elementWidth) / 2;
                //If BritezaHorizontalAlignment.Left
                default:
                    return container.Left;
            }
        }

        /// <summary>
        /// Top edge for an element by vertical alignment, with Top as the fallback for any other
        /// value.
        /// </summary>
        private float CalcYPosition(BritezaRect container, float elementHeight)
        {
            switch (_delegate.VerticalAlignment)
            {
                case BritezaVerticalAlignment.Bottom:
                    return container.Bottom - elementHeight;
                case BritezaVerticalAlignment.Center:
                    return container.Top + (container.Height - elementHeight) / 2;
                //If BritezaVerticalAlignment.Top
                default:
                    return container.Top;
            }
        }

        /// <summary>
        /// Start of an element of the given size within the span from begin to end. Example: a span
        /// from 10 to 110 and size 40 give 10 at Beginning, 40 at Middle and 70 otherwise.
        /// </summary>
        private float CalcRelativePosition(float begin, float end, float size)
        {
            switch (_delegate.RelativeElementPlacement)
            {
                case RelativeElementPlacement.Beginning:
                    return begin;
                case RelativeElementPlacement.Middle:
                    return begin + (end - begin - size) / 2;
                //If RelativeElementPlacement.End
                default:
                    return end - size;
            }
        }

        /// <summary>
        /// Caps the delegate's spacing at maxValue, so the spacing alone never exceeds the
        /// dimension it is taken from.
        /// </summary>
        private float CalcSpacing(float maxValue)
        {
            return Math.Min(maxValue, _delegate.Spacing);
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Whether this helper has asked the delegate to add each child; only ValidateChildren
        /// changes these.
        /// </summary>
        private bool _hasChildImage;
        private bool _hasChildText;

        #endregion
    }
}
