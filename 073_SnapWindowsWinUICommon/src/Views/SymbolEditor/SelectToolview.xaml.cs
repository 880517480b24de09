/*
 * A XAML grid bound to the select tool view model, which the constructor sets as its DataContext.
 */
namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    public partial class SelectToolView : global::Microsoft.UI.Xaml.Controls.Grid
    {
        public SelectToolView(
            global::Snap.Core.ViewModels.SymbolEditor.SelectToolViewModel vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
        }
    
        /// <summary>
        /// Yields null once DataContext holds anything of another type.
        /// </summary>
        public global::Snap.Core.ViewModels.SymbolEditor.SelectToolViewModel ViewModel => this.DataContext as global::Snap.Core.ViewModels.SymbolEditor.SelectToolViewModel;
    }
}
