/*
 * Shows a WinUI editor page of per-language settings plus a help popover, driven by its view model
 * through a one-way binding. The binding, described once in the static constructor, pushes the
 * view model's HelpViewModel and LanguageSettingsViewModels into the matching view properties.
 * Setting the language list rebuilds GroupedLanguageSettings, and setting the help view model
 * replaces the open flyout. Dispose releases the flyout, the help view model and the binding
 * context.
 */
using System.Linq;
using MvvmCross.Base;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public sealed partial class PageSetLanguageSettingsView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {

        /// <summary>
        /// Shared by every instance; the static constructor pairs each view property with its view
        /// model source.
        /// </summary>
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLanguageSettingsView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetLanguageSettingsViewModel> BindingDescription;

        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLanguageSettingsView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetLanguageSettingsViewModel> _bindingContext;

        private global::Microsoft.UI.Xaml.Controls.Flyout _helpFlyout;

        private global::Snap.Core.ViewModels.Common.TextPopoverViewModel _helpViewModel;

        public PageSetLanguageSettingsView()
        {
            InitializeComponent();
        }

        public global::Snap.Core.ViewModels.Editor.PageSet.PageSetLanguageSettingsViewModel ViewModel { get => (global::Snap.Core.ViewModels.Editor.PageSet.PageSetLanguageSettingsViewModel)DataContext; }

        public global::System.Collections.Generic.IEnumerable<global::System.Linq.IGrouping<string, LanguageSettingsListItem>> GroupedLanguageSettings { get; private set; }

        public global::Snap.Core.ViewModels.Common.TextPopoverViewModel HelpViewModel
        {
            get => _helpViewModel;
            set
            {
                // Skipping an identical value keeps the open flyout from being closed and its view
                // model disposed while still shown.
                if (_helpViewModel == value)
                {
                    return;
                }

                // The previous flyout is hidden and its view model disposed before the new value
                // is stored, so at most one help flyout stays open.
                _helpFlyout?.Hide();
                _helpFlyout = null;
                _helpViewModel?.DisposeIfDisposable();

                _helpViewModel = value;
                // A null value only clears the popover; no flyout is built.
                if (_helpViewModel == null)
                {
                    return;
                }

                _helpFlyout = new global::Microsoft.UI.Xaml.Controls.Flyout();
                _helpFlyout.Placement = global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Left;
                _helpFlyout.Content = new global::Microsoft.UI.Xaml.Controls.TextBlock()
                {
                    MaxWidth = 400.0,
                    TextWrapping = global::Microsoft.UI.Xaml.TextWrapping.WrapWholeWords,
                    Text = _helpViewModel.Text
                };
                // The handler closes the instance that was current when the flyout was built, and
                // only while that instance is still the current one.
                var helpViewModel = _helpViewModel;
                _helpFlyout.Closed += (object sender, object o) =>
                {
                    if (ReferenceEquals(_helpViewModel, helpViewModel))
                    {
                        helpViewModel.Close();
                    }
                };
                // The flyout opens to the left of the child named PART_RightButton.
                _helpFlyout.ShowAt(this.FindChild("PART_RightButton"));
            }
        }

        public global::System.Collections.Generic.IEnumerable<global::Snap.Core.ViewModels.Editor.PageSet.LanguageSettingsViewModel> LanguageSettingsViewModels
        {
            // The getter reads the view model directly; the setter only rebuilds the grouped list
            // the page displays.
            get => ViewModel.LanguageSettingsViewModels;
            set
            {
                var innerItems = new global::System.Collections.Generic.List<LanguageSettingsListItem>();
                // Each language yields two items, the second flagged as the form-contractions
                // setting; two languages give four items in two groups of two.
                foreach (var languageDefinitionViewModel in value)
                {
                    innerItems.Add(new LanguageSettingsListItem(languageDefinitionViewModel, isFormContractionsSetting: false));
                    innerItems.Add(new LanguageSettingsListItem(languageDefinitionViewModel, isFormContractionsSetting: true));
                }

                // GroupBy runs lazily over the list built here, and languages sharing a display
                // name fall into the same group.
                GroupedLanguageSettings = innerItems
                    .GroupBy(u => u.ViewModel.LanguageDisplayName);
            }
        }

        protected override void InitializeBindings()
        {
            // Any earlier context is disposed first so a repeated call leaves only one binding
            // pushing values into this view.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLanguageSettingsView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetLanguageSettingsViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Mirrors the HelpViewModel setter's teardown, then drops the binding context so
                // no further values arrive after disposal.
                _helpFlyout?.Hide();
                _helpFlyout = null;
                _helpViewModel?.DisposeIfDisposable();
                _helpViewModel = null;
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        static PageSetLanguageSettingsView()
        {
            var bindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLanguageSettingsView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetLanguageSettingsViewModel>();
            bindingDescription.Add(v => v.HelpViewModel, vm => vm.HelpViewModel);
            bindingDescription.Add(v => v.LanguageSettingsViewModels, vm => vm.LanguageSettingsViewModels);
            BindingDescription = bindingDescription;
        }
    }
}
