using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Shapes;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// A button with a drop shadow.
    /// </summary>
    public class SnapDropShadowButton : SnapButton
    {
        #region Visual Dependency Properties

        /// <summary>
        /// The DropShadowRectangle style dependency property.
        /// </summary>
        public static readonly DependencyProperty DropShadowStyleProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDropShadowButton>(nameof(DropShadowStyle));

        #endregion


        #region Private Fields

        /// <summary>
        /// Template part that draws the shadow. It is null until the template is applied or when
        /// the template has no such part.
        /// </summary>
        private Rectangle _dropShadowRectangle;


        #endregion


        #region Constructor, Destructor

        ///<summary>
        /// Constructor
        ///</summary>
        public SnapDropShadowButton() : base("SnapDropShadowButtonStyle")
        { }

        #endregion


        #region Public Properties

        /// <summary>
        /// Gets or sets the DropShadow style.
        /// </summary>
        public Style DropShadowStyle
        {
            get => (Style)GetValue(DropShadowStyleProperty);
            set => SetValue(DropShadowStyleProperty, value);
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _dropShadowRectangle = GetTemplateChild("DropShadowRectangle") as Rectangle;

            // A corner radius change that arrives before the template exists is skipped, so the
            // current radius is applied as soon as the part is found.
            UpdateDropShadowRadius();
        }

        /// <inheritdoc />
        protected override void HandleCornerRadiusChanged()
        {
            base.HandleCornerRadiusChanged();
            UpdateDropShadowRadius();
        }

        #endregion


        #region Private Methods

        private void UpdateDropShadowRadius()
        {
            if (_dropShadowRectangle == null)
            {
                return;
            }

            // The drop shadow is further away from the content inside for some reason.
            // Therefore, we offset it.
            var radiusOffset = SnapCornerRadius.TopLeft + BorderThickness.Left;
            // Example: TopLeft 8 and a left border of 2 give a radius of 10 on both axes. Only the
            // top-left corner drives the shadow's single radius.
            _dropShadowRectangle.RadiusX = _dropShadowRectangle.RadiusY = radiusOffset;
        }
        #endregion
    }
}
