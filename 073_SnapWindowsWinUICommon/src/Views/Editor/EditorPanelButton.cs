/*
 * A SnapButton that applies EditorPanelButtonStyle from the application resources and adds Image
 * and Text dependency properties registered on this type, for the template to bind to.
 */
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.ViewModels;
using Snap.Windows.WinUI.Common.Views.Common;
using DependencyPropertyHelper = Snap.Windows.WinUI.Common.Views.Common.DependencyPropertyHelper;

namespace Snap.Windows.WinUI.Common.Views.Editor
{
    public class EditorPanelButton : SnapButton
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyPropertyHelper.CreateDependencyProperty<EditorPanelButton>(nameof(Image));

        /// <summary>
        /// Declared with 'new', so it hides any inherited TextProperty. Code that reaches it
        /// through the base type still gets the base field.
        /// </summary>
        public static readonly new DependencyProperty TextProperty  =
            DependencyPropertyHelper.CreateDependencyProperty<EditorPanelButton>(nameof(Text));

        public EditorPanelButton()
        {
            this.Style = Microsoft.UI.Xaml.Application.Current.Resources["EditorPanelButtonStyle"] as Microsoft.UI.Xaml.Style;
        }

        public virtual IBritezaImage? Image
        {
            get { return (IBritezaImage?)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// 'new virtual' hides the base member, so a SnapButton-typed reference resolves to the
        /// base Text and not to this one.
        /// </summary>
        public new virtual string? Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

    }
}
