/*
 * A WinUI Grid view that receives its view model in the constructor, passes both itself and the
 * model to a DataContextHandler, and reads the model back by casting its current DataContext.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.VocabPlanner;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;
public sealed partial class VocabPlannerOffObfuscatorView : Grid, IDataContextHandlerOwner
{
	public VocabPlannerOffObfuscatorView(VocabPlannerOffObfuscatorViewModel viewModel)
	{
		InitializeComponent();
		DataContextHandler = new DataContextHandler(this, viewModel);
	}

	/// <summary>
	/// The cast throws InvalidCastException if DataContext holds another type, and returns null
	/// while DataContext is unset.
	/// </summary>
	public VocabPlannerOffObfuscatorViewModel ViewModel => (VocabPlannerOffObfuscatorViewModel)base.DataContext;

	public DataContextHandler DataContextHandler { get; }

	public void HandleNewDataContext()
	{
	}
}
