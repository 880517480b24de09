namespace Snap.Windows.WinUI.Common.Views.Content
{
    /// <summary>
    /// NotificationView
    /// </summary>
    public sealed partial class NotificationView : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.IDisposable, global::Snap.Windows.WinUI.Common.IDataContextHandlerOwner
    {
        /// <summary>
        /// NotificationView
        /// </summary>
        public NotificationView(global::Snap.Core.ViewModels.Content.NotificationViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// The bindable <see cref="global::Snap.Core.ViewModels.Content.NotificationViewModel"/>
        /// </summary>
        public global::Snap.Core.ViewModels.Content.NotificationViewModel ViewModel => (global::Snap.Core.ViewModels.Content.NotificationViewModel)this.DataContext;
        public DataContextHandler DataContextHandler
        {
            get;
        }
        public void HandleNewDataContext()
        {
        }

        /// <summary>
        /// Disposes the class
        /// </summary>
        public void Dispose()
        {
            this.DataContextHandler?.Dispose();
        }
    }
}
