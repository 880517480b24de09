using Snap.Core.Common;

namespace Snap.Core.ViewModels.GuidedWalkthrough;

/// <summary>
/// Represents a UI element highlight in guided walkthrough.
/// </summary>
public class GuideHighlight
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GuideHighlight" /> class.
    /// </summary>
    /// <param name="highlight">The highlight.</param>
    /// <param name="childTarget">The child target.</param>
    /// <param name="cornerRadius">Corner Radius.</param>
    /// <param name="highlightAdornment">Highlight adornment. Used for checkmark icon in menu highlight.</param>
    public GuideHighlight(object highlight, object childTarget, float cornerRadius = 0f, IBritezaImage highlightAdornment = null)
    {
        // Highlight and ChildTarget are untyped. The toolbar page passes view models, and passes
        // the same object for both when no visible button exists.
        Highlight = highlight;
        ChildTarget = childTarget;
        HighlightAdornment = highlightAdornment;
        // Next is not set here and starts null, which marks the end of the highlight chain.
        CornerRadius = cornerRadius;
    }

    /// <summary>
    /// Highlights one element, with no separate child target.
    /// </summary>
    /// <param name="targetElement">The element to highlight.</param>
    /// <param name="padding">Space left around the element.</param>
    /// <param name="animationImage">Image shown on the highlight, such as the dragging finger.</param>
    public GuideHighlight(object targetElement, float padding = 0f, IBritezaImage animationImage = null)
        : this(targetElement, null, highlightAdornment: animationImage)
    {
        Padding = padding;
    }

    /// <summary>
    /// Gets the highlight, used to determine where the mask goes
    /// </summary>
    public object Highlight { get; }

    /// <summary>
    /// Gets the child target, used to position the information overlay
    /// </summary>
    /// <value>The child target.</value>
    public object ChildTarget { get; }

    /// <summary>
    /// Gets or sets the next highlight in our linked list of highlights, used to allow multi-layered highlights.
    /// </summary>
    /// <value>The next.</value>
    public GuideHighlight Next { get; set; }

    /// <summary>
    /// Corner Radius, used to create rounded corners on the cropped out rectangle so the target shape doesn't have sharp corners showing
    /// </summary>
    public float CornerRadius { get; }

    /// <summary>
    /// Highlight adornment icon, will be a checkbox in settings.
    /// </summary>
    public IBritezaImage HighlightAdornment { get; }

    /// <summary>
    /// Space left around the highlighted element.
    /// </summary>
    public float Padding { get; }
};
