using Snap.Core.Common;
using Newtonsoft.Json;
namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Represents the style of the scroll up/down buttons for <see cref="IVisualSettings"/>
    /// </summary>
    public class ScrollButtonStyle
    {
        #region public Properties
        /// <summary>
        /// Determine whether or not to use default scroll buttons for the page
        /// </summary>
        public bool UseDefault { get; set; }
        /// <summary>
        /// Gets or sets the color used to draw the background of the scroll up/down buttons
        /// </summary>
        [JsonConverter(typeof(BritezaColorToIntConverter))]
        public BritezaColor BackgroundColor { get; set; }
        /// <summary>
        /// Gets or sets the color used to draw the border of the scroll up/down buttons
        /// </summary>
        [JsonConverter(typeof(BritezaColorToIntConverter))]
        public BritezaColor BorderColor { get; set; }
        /// <summary>
        /// Gets or sets the color used to draw the arrows of the scroll up/down buttons
        /// </summary>
        [JsonConverter(typeof(BritezaColorToIntConverter))]
        public BritezaColor ArrowColor { get; set; }
        /// <summary>
        /// Gets or sets the border width used to draw the scroll up/down buttons
        /// </summary>
        public float BorderWidth { get; set; }
        #endregion public Properties
        #region public member functions
        /// <summary>
        /// Performs a deep copy of an entity
        /// Content Logged
        /// </summary>
        /// <returns><see cref="ScrollButtonStyle"/>clone of entity</returns>
        public ScrollButtonStyle DeepCopy()
        {
            // Deep copy via CopyMonitor: plain values are copied, while each color is rebuilt from
            // its ARGB value so the clone never shares a BritezaColor instance with the source.
            var clone = new ScrollButtonStyle();
            CopyMonitor.PerformCopy(this, clone, context =>
            {
                context.Copy(nameof(UseDefault));
                // A null source color becomes a BritezaColor with ARGB 0 in the clone, so the clone's
                // colors are never null.
                context.Set(nameof(BackgroundColor), new BritezaColor(BackgroundColor?.ARGB ?? 0));
                context.Set(nameof(BorderColor), new BritezaColor(BorderColor?.ARGB ?? 0));
                context.Set(nameof(ArrowColor), new BritezaColor(ArrowColor?.ARGB ?? 0));
                context.Copy(nameof(BorderWidth));
            });
            return clone;
        }
        #endregion //public member functions
    }
}
