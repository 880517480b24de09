/*
 * Extends the atom render data holder with the state of a move: whether it is a copy, a MoveState
 * that can be replaced after construction, and a LastBlinkTick that callers set, next to the
 * BlinkInterval and BlinkRenderDataId constants.
 */
using PelteMex.Rubicon.Drawing.Commands;

namespace Briteza.Atlas.Internal.DataModel
{
    class BritezaAtlasMoveAtomCommanderRenderer : BritezaAtlasAtomCommanderRenderer
    {
        public const int BlinkInterval = 600;
        public const string BlinkRenderDataId = "BlinkRenderDataId";

        public BritezaAtlasMoveAtomCommanderRenderer(System.Collections.Generic.IReadOnlyList<PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomRenderData> renderDataList,
                                                 bool isCopy, AtomMoveState moveState)
            : base(renderDataList)
        {
            IsCopy = isCopy;
            MoveState = moveState;
        }

        public bool IsCopy { get; }
        public AtomMoveState MoveState { get; set; }
        public int LastBlinkTick { get; set; }
    }
}
