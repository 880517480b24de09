namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    public sealed partial class OpenKeyboardParametersView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenKeyboardParametersView"/> class.
        /// </summary>
        public OpenKeyboardParametersView()
        {
            this.InitializeComponent();
        }

        public global::Snap.Core.ViewModels.Editor.Common.Command.OpenKeyboardParametersViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.Common.Command.OpenKeyboardParametersViewModel)this.DataContext;
    }
}
