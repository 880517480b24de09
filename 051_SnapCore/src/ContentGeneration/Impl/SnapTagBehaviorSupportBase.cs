namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Behavior support tags also report which data attributes identify each BehaviorSupportItem.
    /// The subclasses here throw NotImplementedException for items they do not handle.
    /// </summary>
    public abstract class SnapTagBehaviorSupportBase : SnapTagBase
    {
        protected SnapTagBehaviorSupportBase(IContentTagAttribute tagAttributeFlags, BaseContentType contentType) : base(tagAttributeFlags, contentType)
        {
        }

        protected SnapTagBehaviorSupportBase(string commaSepAttribs, BaseContentType contentType) : base(commaSepAttribs, contentType)
        {
        }

        /// <summary>
        ///   How to identify a Data element of a certain type. Generic Interface implementation
        /// </summary>
        /// <param name="behaviorSupportItem"></param>
        /// <returns></returns>
        public abstract IAttributeCollection GetChildDataIdentifiers(BehaviorSupportItem behaviorSupportItem);
    }
}
