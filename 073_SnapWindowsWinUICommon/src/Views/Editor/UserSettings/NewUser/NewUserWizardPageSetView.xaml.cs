/*
 * Shows a list of page-set items on a new-user wizard page. The constructor subscribes to the
 * list's container and click events, and `UnconventionalDispose` removes both handlers when
 * `disposing` is true. As each container is prepared, it gets an automation id built from its
 * item's display text, and a click runs that item's select command.
 */
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;
using System.ComponentModel;
using System.Linq;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser
{
    public sealed partial class NewUserWizardPageSetView : WizardPageBase

    {
        public NewUserWizardPageSetView()
        {
            this.InitializeComponent();

            this.PageSetList.ContainerContentChanging += this.ContainerContentChanging;
            this.PageSetList.ItemClick += this.OnPageSetItemClick;
        }

        /// <summary>
        /// Casts the `DataContext` directly, so a `DataContext` of another type throws and a null
        /// one yields null.
        /// </summary>
        public NewUserWizardPageSetViewModel ViewModel => (NewUserWizardPageSetViewModel)this.DataContext;

        private void ContainerContentChanging(Microsoft.UI.Xaml.Controls.ListViewBase sender, Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.Item is NewUserWizardPageSetItem item)
            {
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(args.ItemContainer,
                new string(item.DisplayText.Select(c => char.IsWhiteSpace(c) ? '_' : c).ToArray()));
            }
        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the same two handlers attached in the constructor.
                this.PageSetList.ContainerContentChanging -= this.ContainerContentChanging;
                this.PageSetList.ItemClick -= this.OnPageSetItemClick;

            }
            base.UnconventionalDispose(disposing);
        }

        private void OnPageSetItemClick(object sender, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
        {
            // Clicks on items of any other type are ignored.
            if (e.ClickedItem is not NewUserWizardPageSetItem pageSetItem)
            {
                return;
            }

            pageSetItem.SelectCommand.Execute();
        }
    }
}
