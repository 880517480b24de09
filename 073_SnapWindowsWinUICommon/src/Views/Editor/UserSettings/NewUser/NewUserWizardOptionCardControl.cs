/*
 * A content control that presents one option card in the new user wizard. It carries six
 * dependency properties: title, subtitle, subtitle spacing, description, button text and a button
 * command. It takes its look from an application-wide style that its constructor looks up. Each
 * CLR property only reads or writes its backing dependency property, so bindings, styles and code
 * setters all share one stored value.
 */
using System.Windows.Input;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser
{
    public sealed class NewUserWizardOptionCardControl : ContentControl
    {
        /// <summary>
        /// Each field registers its property through the shared helper, keyed by nameof of the
        /// matching CLR property, so renaming a property keeps the registration name in step.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardOptionCardControl>(nameof(TitleText), null);

        public static readonly DependencyProperty SubTitleTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardOptionCardControl>(nameof(SubTitleText), null);

        public static readonly DependencyProperty SubTitleCharacterSpacingProperty =
            DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardOptionCardControl>(nameof(SubTitleCharacterSpacing), null);

        public static readonly DependencyProperty DescriptionTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardOptionCardControl>(nameof(DescriptionText), null);

        public static readonly DependencyProperty ButtonTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardOptionCardControl>(nameof(ButtonText), null);

        public static readonly DependencyProperty ButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardOptionCardControl>(nameof(ButtonCommand), null);

        public NewUserWizardOptionCardControl()
        {
            // The style comes from the Application.Current resources at construction time, so the
            // resource must be loaded before any card is created. The as cast leaves Style null if
            // that entry is not a Style.
            Style = Application.Current.Resources["NewUserWizardOptionCardStyle"] as Style;
        }

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        public string SubTitleText
        {
            get => (string)GetValue(SubTitleTextProperty);
            set => SetValue(SubTitleTextProperty, value);
        }

        /// <summary>
        /// Stored and read as an int, unlike the other card properties, which hold strings or a
        /// command.
        /// </summary>
        public int SubTitleCharacterSpacing
        {
            get => (int)GetValue(SubTitleCharacterSpacingProperty);
            set => SetValue(SubTitleCharacterSpacingProperty, value);
        }

        public string DescriptionText
        {
            get => (string)GetValue(DescriptionTextProperty);
            set => SetValue(DescriptionTextProperty, value);
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        /// <summary>
        /// Holds the command object itself; nothing in this class invokes it.
        /// </summary>
        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }
    }
}
