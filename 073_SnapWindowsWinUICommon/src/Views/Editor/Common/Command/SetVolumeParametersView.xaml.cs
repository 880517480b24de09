/*
 * Keeps a volume slider and its text box in step on an editor page, so a zero volume shows as an
 * empty box while the user edits, and an empty box sets the slider to 0. Each proposed edit is
 * checked with the view model's IsValid before the box accepts it. Pressing Enter navigates back,
 * and leaving an empty box puts "0" back. Handlers are attached in the constructor and detached in
 * Dispose, so any new subscription needs a matching removal there.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    /// <summary>
    /// This view allows the user to edit their Set Volume Activity.
    /// </summary>
    public sealed partial class SetVolumeParametersView : EditorPage
    {
        public SetVolumeParametersView()
        {
            InitializeComponent();

            this.VolumeSetSlider.ValueChanged += this.OnSliderValueChanged;
            this.VolumeLevelTextBox.BeforeTextChanging += this.TextBox_PreviewTextInput;
            this.VolumeLevelTextBox.KeyUp += this.ValueTextBoxKeyUp;
            this.VolumeLevelTextBox.GotFocus += this.VolumeLevelTextBox_GotFocus;
            this.VolumeLevelTextBox.LostFocus += this.VolumeLevelTextBox_LostFocus;
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on an explicit dispose, before the base class runs its
            // own cleanup.
            if (disposing)
            {
                this.VolumeSetSlider.ValueChanged -= this.OnSliderValueChanged;
                this.VolumeLevelTextBox.BeforeTextChanging -= this.TextBox_PreviewTextInput;
                this.VolumeLevelTextBox.KeyUp -= this.ValueTextBoxKeyUp;
                this.VolumeLevelTextBox.GotFocus -= this.VolumeLevelTextBox_GotFocus;
                this.VolumeLevelTextBox.LostFocus -= this.VolumeLevelTextBox_LostFocus;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Use public getter allow access to binding class's view model property.
        /// </summary>
        public new Snap.Core.ViewModels.Editor.Common.Command.SetVolumeParametersViewModel ViewModel => (Snap.Core.ViewModels.Editor.Common.Command.SetVolumeParametersViewModel)this.DataContext;

        private void OnSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            this.EraseTextBoxIfNecessary();
        }

        /// <summary>
        /// Empty, "0" and "00" all count as zero. Clearing them means the user types a new number
        /// instead of appending to a leading zero.
        /// </summary>
        private void EraseTextBoxIfNecessary()
        {
            // Replace "0" with an empty text box
            if (this.VolumeLevelTextBox.Text == string.Empty ||
                 this.VolumeLevelTextBox.Text == "00" || this.VolumeLevelTextBox.Text == "0")
            {
                this.VolumeLevelTextBox.Text = string.Empty;
            }
        }

        private void ZeroOutSliderIfNecessary()
        {
            // If the textbox doesn't have a value, set the slider to 0
            if (this.VolumeLevelTextBox.Text == string.Empty ||
                this.VolumeLevelTextBox.Text == "00" || this.VolumeLevelTextBox.Text == "0"
            )
            {
                this.VolumeSetSlider.Value = 0;
            }
        }

        /// <summary>
        /// Allow the user to be done editing by hitting the enter key.
        /// </summary>
        private void ValueTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter)
            {
                // Navigation happens first; the zero and blank checks below still run on this
                // page's controls afterwards.
                this.Frame.GoBack();
            }

            // Typing "00" first sets the slider to 0 and then clears the box, so the field stays
            // blank while the value is zero.
            this.ZeroOutSliderIfNecessary();
            this.EraseTextBoxIfNecessary();
        }

        private void VolumeLevelTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.EraseTextBoxIfNecessary();
            // Selecting all lets the next keystroke replace any remaining value.
            VolumeLevelTextBox.SelectAll();
        }

        private void VolumeLevelTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only an empty box is restored, so the field never shows blank once it loses focus.
            if (this.VolumeLevelTextBox.Text == string.Empty)
            {
                this.VolumeLevelTextBox.Text = "0";
            }
        } 

        private void TextBox_PreviewTextInput(Microsoft.UI.Xaml.Controls.TextBox sender, TextBoxBeforeTextChangingEventArgs args)
        {
            // Empty text is always allowed so the user can delete everything. Any other proposal
            // is cancelled when IsValid rejects it, which leaves the previous text in place; the
            // parsed number is discarded.
            if (args.NewText != string.Empty)
            {
                args.Cancel = !ViewModel.IsValid(args.NewText, out int _);
            }
        }
    }
}
