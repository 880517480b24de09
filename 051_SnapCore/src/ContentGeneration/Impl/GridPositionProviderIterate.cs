using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Position provider for template buttons tagged <see cref="BtnAttribute.Next"/>. The first such
    /// button drives the fill for every visible input-layout button carrying the same serialized tag
    /// (later ones are skipped by the generator), so the positions are the cells of all those
    /// buttons, each cloned on the output layout, each taking the next content node.
    /// </summary>
    public class GridPositionProviderIterate : IGridPositionProvider<GridPosition>
    {
        GridPosition InitialPosition { get; }
        IContentTag PageInTag { get; }
        IContentTag ButtonInTag { get; }
        PageLayout PageLayoutIn { get; }
        PageLayout PageLayoutOut { get; }

        /// <summary>
        /// A null page tag falls back to a new SnapTagRoot; the button tag must not be null, as it
        /// is re-read from its serialized form.
        /// </summary>
        public GridPositionProviderIterate(GridPosition initialPosition, IContentTag pageInTag, IContentTag buttonInTag, PageLayout pageLayoutIn, PageLayout pageLayoutOut)
        {
            var snapContentTagHelper = new SnapContentTagHelper();
            InitialPosition = initialPosition;
            PageInTag = pageInTag ?? new SnapTagRoot();
            ButtonInTag = snapContentTagHelper.DeserializeContentTag(buttonInTag.SerializedTag);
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
        /// The input-layout cells of the visible buttons with the same serialized tag, in placement
        /// order; a cell that is the output layout's up-navigation slot is skipped.
        /// </summary>
        public IEnumerable<GridPosition> GetPositions()
        {
            var btnsInLayout = SnapContentTagUtils.GetVisibleButtonsInLayout(PageLayoutIn);
            var btnsPositionsSameTag = SnapContentTagUtils.GetButtonPositionsInLayout(SnapContentTagUtils.FilterButtonsBySerializedTag(ButtonInTag, btnsInLayout).ToList(), PageLayoutIn).ToList();
            foreach (var position in btnsPositionsSameTag)
            {
                var newPosition = new GridPosition(position.Column, position.Row);
                if (!SnapContentTagUtils.IsUpNavButtonPosition(newPosition, PageLayoutOut))
                {
                    yield return newPosition;
                }
            }
        }
    }
}
