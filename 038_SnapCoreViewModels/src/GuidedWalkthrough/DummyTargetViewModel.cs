using Snap.Core.Common;

namespace Snap.Core.ViewModels.GuidedWalkthrough;

/// <summary>
/// Dummy target ViewModel for use in cases where we need our guide highlight to be in empty space while in words mode.
/// </summary>
public class DummyTargetViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DummyTargetViewModel" /> class.
    /// </summary>
    /// <param name="horizontalAlignment">Horizontal alignment of the dummy in the center section of the overlay.</param>
    /// <param name="verticalAlignment">Vertical alignment of the dummy in the center section of the overlay.</param>
    public DummyTargetViewModel(BritezaHorizontalAlignment horizontalAlignment, BritezaVerticalAlignment verticalAlignment)
    {
        // Both alignments are fixed at construction. A different placement needs a new instance,
        // which also makes the page's property setter raise a change.
        HorizontalAlignment = horizontalAlignment;
        VerticalAlignment = verticalAlignment;
    }

    /// <summary>
    /// Gets the horizontal alignment.
    /// </summary>
    /// <value>The horizontal alignment.</value>
    public BritezaHorizontalAlignment HorizontalAlignment { get; }

    /// <summary>
    /// Gets the vertical alignment.
    /// </summary>
    /// <value>Vertical alignment of dummy target.</value>
    public BritezaVerticalAlignment VerticalAlignment { get; }
}
