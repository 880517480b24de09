using System;

using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// <para>Implementation of <see cref="IVisualCreator"/> that assists with lifetime management of the <see cref="Visual"/> that
    /// is created. This garbage-collectable entity holds no references to the <see cref="Visual"/> so it can be dumped if it isn't
    /// referenced elsewhere.</para>
    /// <para><inheritdoc cref="IVisualCreator"/></para>
    /// </summary>
    public class VisualCreatorTracker: IVisualCreator
    {
        ///<inheritdoc cref="IVisualCreator.CreateVisualTree"/>
        ///<param name="creationFinishedAction">Action to perform when the <see cref="Visual"/> creation has been finished.</param>
        public VisualCreatorTracker(Func<Boolean, IVisualCreator> creationFunc, Action creationFinishedAction)
        {
            this.CreationFunc = creationFunc;
            this.FinishedAction = creationFinishedAction;
        }
        /// <summary>
        /// <para>Construct an instance of VisualCreatorTracker using another <see cref="IVisualCreator"/> to generate the
        /// <see cref="Visual"/> when requested.</para>
        /// </summary>
        /// <param name="creator">The <see cref="IVisualCreator"/> to generate the initial <see cref="Visual"/>.</param>
        /// <param name="creationFinishedAction">Action to perform when the <see cref="Visual"/> creation has been finished.</param>
        public VisualCreatorTracker(IVisualCreator creator, Action creationFinishedAction)
        {
            this.Creator = creator;
            this.FinishedAction = creationFinishedAction;
        }
        private Func<Boolean, IVisualCreator> CreationFunc { get; set; }
        private IVisualCreator Creator { get; set; }
        private Action FinishedAction { get; }
        ///<inheritdoc cref="IVisualCreator.CreateVisualTree"/>
        ///<remarks>Also caches the result if needed.</remarks>
        ///<returns>A <see cref="Visual"/> when there is one that has not yet finished, null when there is none.</returns>
        public IVisualCreator CreateVisualTree(Boolean animate)
        {
            // Creator is asked first. If it is missing or returns null, CreationFunc is tried, but
            // only until it has been cleared after a first success.
            if ((this.Creator?.CreateVisualTree(animate) ?? this.CreationFunc?.Invoke(animate)) is IVisualCreator creator)
            {
                // Dropping the function means later calls go only through the latest creator.
                this.CreationFunc = null;
                this.Creator = creator;
                // Returning the tracker rather than the inner creator keeps later calls coming
                // back here, so completion can be reported.
                return this;
            }
            // This runs on every call that yields no creator, including the first call when both
            // inputs are null.
            this.FinishedAction?.Invoke();
            return null;
        }
    }
}
