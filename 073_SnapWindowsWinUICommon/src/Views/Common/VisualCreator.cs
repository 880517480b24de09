using System;

using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Implementation of <see cref="IVisualCreator"/> that invokes a specified function to generate a <see cref="Visual"/> on-demand.
    /// </summary>
    public class VisualCreator: IVisualCreator
    {
        /// <inheritdoc cref="IVisualCreator.CreateVisualTree"/>
        /// <param name="creationFunc">The function that returns an <see cref="IVisualCreator"/>
        /// that can be called to generate the content.</param>
        public VisualCreator(Func<Boolean, IVisualCreator> creationFunc) 
            => this.CreationFunc = creationFunc;
        /// <summary>
        /// The function that is called to create the content.
        /// </summary>
        public Func<Boolean, IVisualCreator> CreationFunc { get; }
        /// <summary>
        /// Function that invokes <see cref="CreationFunc"/> to generate the required <see cref="Visual"/> instances when asked.
        /// </summary>
        /// <param name="animate">Whether the generated <see cref="Visual"/> tree should be animated on display</param>
        /// <returns>An <see cref="IVisualCreator"/> that can be used to generate a visual tree. Can be null if the content
        /// is no longer needed.</returns>
        public IVisualCreator CreateVisualTree(Boolean animate) => this.CreationFunc?.Invoke(animate);
    }
}
