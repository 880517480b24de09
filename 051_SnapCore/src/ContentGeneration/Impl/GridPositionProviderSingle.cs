using System.Collections;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Position provider for a template button without a fill attribute: the button is placed once,
    /// in the output cell that clones its cell on the input layout (as
    /// <see cref="GridPositionProviderAutofill"/> does for a button without attributes).
    /// </summary>
    public class GridPositionProviderSingle : IGridPositionProvider<GridPosition>
    {
        GridPosition InitialPosition { get; }
        IContentTag PageInTag { get; }
        IContentTag ButtonInTag { get; }
        PageLayout PageLayoutIn { get; }
        PageLayout PageLayoutOut { get; }

        public GridPositionProviderSingle(GridPosition initialPosition, IContentTag pageInTag, IContentTag buttonInTag, PageLayout pageLayoutIn, PageLayout pageLayoutOut)
        {
            InitialPosition = initialPosition;
            PageInTag = pageInTag;
            ButtonInTag = buttonInTag;
            PageLayoutIn = pageLayoutIn;
            PageLayoutOut = pageLayoutOut;
        }

        public IEnumerator<GridPosition> GetEnumerator()
        {
            return GetPositions().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One position only: the template button's own cell.
        /// </summary>
        public IEnumerable<GridPosition> GetPositions()
        {
            yield return new GridPosition(InitialPosition.Column, InitialPosition.Row);
        }
    }
}
