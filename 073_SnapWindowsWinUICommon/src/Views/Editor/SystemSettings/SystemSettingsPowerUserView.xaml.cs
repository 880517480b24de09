/*
 * Runs the power-user system settings page. Choosing a list item asks the view model to show a sub
 * editor, and a button copies the view model's hardware id to the clipboard. A static one-way
 * binding description maps the view model's SubEditorViewModel onto the view's property of the
 * same name. Each InitializeBindings call swaps in a fresh binding context, and Dispose releases
 * it along with the event handlers.
 */
using WinRT;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Sys = System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.DataTransfer;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings
{
    public sealed partial class SystemSettingsPowerUserView : ParentEditorPage
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance of the page.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SystemSettingsPowerUserView, SystemSettingsPowerUserViewModel>
            ViewModelBindingDescription;

        private SimpleOneWayBindingContext<
            SystemSettingsPowerUserView,
            SystemSettingsPowerUserViewModel> _viewModelBindingContext;


        public SystemSettingsPowerUserView()
        {
            this.InitializeComponent();

            this.ListView.SelectionChanged += ListViewSelectionChanged;
            this.CopyDeviceIdButton.Click += OnCopyDeviceId;
        }

        /// <summary>
        /// Direct cast: yields null while DataContext is null and throws InvalidCastException if it
        /// holds any other type.
        /// </summary>
        public SystemSettingsPowerUserViewModel ViewModel => (SystemSettingsPowerUserViewModel)DataContext;

        protected override void InitializeBindings()
        {
            // Releases the context from an earlier call before building the next, so at most one
            // context is held at a time.
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;

            _viewModelBindingContext = new SimpleOneWayBindingContext<
                SystemSettingsPowerUserView,
                SystemSettingsPowerUserViewModel>(this, ViewModel, ViewModelBindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewModelBindingContext?.Dispose();
                _viewModelBindingContext = null;

                // Detaches exactly the two handlers attached in the constructor.
                this.ListView.SelectionChanged -= ListViewSelectionChanged;
                this.CopyDeviceIdButton.Click -= OnCopyDeviceId;
            }
            base.Dispose(disposing);
        }

        static SystemSettingsPowerUserView()
        {
            var viewModelBindingDescription = new SimpleOneWayBindingDescription<SystemSettingsPowerUserView, SystemSettingsPowerUserViewModel>();
            viewModelBindingDescription.Add(
                v => v.SubEditorViewModel,
                vm => vm.SubEditorViewModel);

            ViewModelBindingDescription = viewModelBindingDescription;
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Show sub editor content.
            if (e.AddedItems?.FirstOrDefault() is ListViewItem listViewItem)
            {
                if (listViewItem.Tag != null)
                {
                    // A tagged item's Tag must be a SystemSettingsPowerUserSubEditorType, or this
                    // cast throws; untagged items open nothing but are still deselected.
                    ViewModel.ShowSubEditor((SystemSettingsPowerUserSubEditorType) listViewItem.Tag);
                }

                // Clear the selected item so the sub editor me be presented again later if user select same item.
                listViewItem.IsSelected = false;
            }
        }

        private void OnCopyDeviceId(object sender, RoutedEventArgs e)
        {
            // Clipboard.SetContent takes a DataPackage, so the hardware id text is wrapped in one
            // first.
            var data = new DataPackage();
            data.SetText(ViewModel.HardwareId);
            Clipboard.SetContent(data);
        }
    }
}
