/*
 * Turns clicks on help-video tiles in the grid into calls to the view model's help command with
 * the clicked video's Uri. The handler is attached in the constructor and detached on dispose.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Core.ViewModels.HelpSystem;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings
{
    public sealed partial class SystemSettingsHelpAndTutorialsView
    {
        public SystemSettingsHelpAndTutorialsView()
        {
            InitializeComponent();

            // Attached after InitializeComponent, because the named grid field is only set once
            // the markup loads.
            HelpVideosGridView.ItemClick += HelpVideosGridView_OnItemClick;
        }

        public SystemSettingsHelpAndTutorialsViewModel ViewModel => (SystemSettingsHelpAndTutorialsViewModel)DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detached only on managed disposal, so the grid no longer holds a reference back
                // to this view.
                HelpVideosGridView.ItemClick -= HelpVideosGridView_OnItemClick;
            }

            base.Dispose(disposing);
        }

        private void HelpVideosGridView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks on items of any other type are ignored.
            if (!(e.ClickedItem is HelpVideoItem helpVideoItem))
            {
                return;
            }

            ViewModel.HelpCommand.Execute(helpVideoItem.Uri);
        }
    }
}
