/*
 * Turns a WinUI text box into one that handles Enter on key release. Each Enter either runs the
 * bound EnterCommand or, if none is bound, applies the EnterKeyBehavior through the shared helper.
 * Dispose detaches the handler the constructor attaches.
 */
using System;
using MvvmCross.Commands;
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class SnapTextBox : TextBox, IDisposable
    {
        public SnapTextBox()
        {
            // The as cast leaves Style null if the resource is not a Style.
            Style = Application.Current.Resources["SnapTextBoxStyle"] as Style;
            KeyUp += OnEnterKeyUp;
        }
        
        public static readonly DependencyProperty EnterCommandProperty = 
            DependencyPropertyHelper.CreateDependencyProperty<SnapTextBox>("EnterCommand");

        public IMvxCommand EnterCommand
        {
            get { return (IMvxCommand)GetValue(EnterCommandProperty); }
            set { SetValue(EnterCommandProperty, value); }
        }

        /// <summary>
        /// Unless set, Enter only hides the on-screen keyboard.
        /// </summary>
        public static readonly DependencyProperty EnterKeyBehaviorProperty = DependencyPropertyHelper.CreateDependencyProperty<SnapTextBox>("EnterKeyBehavior",EnterKeyBehavior.HideOsk);

        public EnterKeyBehavior EnterKeyBehavior
        {
            get { return (EnterKeyBehavior)GetValue(EnterKeyBehaviorProperty); }
            set { SetValue(EnterKeyBehaviorProperty, value); }
        }

        public void Dispose()
        {
            base.KeyUp -= OnEnterKeyUp;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // Puts the caret after the last character with nothing selected.
            Select(Text.Length, 0);
        }

        private void OnEnterKeyUp(object sender, KeyRoutedEventArgs keyRoutedEventArgs)
        {
            // Read-only boxes ignore Enter entirely.
            if (IsReadOnly) return;
            TextControlHelper.HandleEnterKey(sender, keyRoutedEventArgs, EnterCommand, EnterKeyBehavior);
        }
    }
}
