/*
 * Declares the callback that receives a VocabPlannerChangeState, either start or end.
 */
namespace Snap.Core.EntityModel
{
    public delegate void VocabPlannerStateChanged(VocabPlannerChangeState state);
}
