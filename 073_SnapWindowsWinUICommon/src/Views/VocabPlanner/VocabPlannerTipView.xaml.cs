using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;

using MvvmCross;

using Snap.Core.Common;
using Snap.Core.ViewModels.VocabPlanner;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;
using Briteza.IrAbstractionComponent;

using Briteza.SecondaryDisplay;

using ZalreRia.HardwareLicensing.DataTypes;

using Windows.Foundation;
using Microsoft.UI.Xaml.Media;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner
{
	/// <summary>
	/// Tip view to display Tips about button configuration in the Vocabulary Planner
	/// </summary>
	public sealed partial class VocabPlannerTipView : Grid, IDataContextHandlerOwner
	{
		/// <summary>
		/// Constructs a new instance of <see cref="VocabPlannerTipView"/>
		/// </summary>
		/// <param name="viewModel">The <see cref="VocabPlannerTipViewModel"/></param>
		public VocabPlannerTipView(VocabPlannerTipViewModel viewModel)
		{
			InitializeComponent();
			// Every binding in the XAML reads ViewModel, which casts DataContext, so a
			// VocabPlannerTipViewModel must be in DataContext before the view loads. The image and
			// command bind once, so a later view model is not picked up there; only the text and
			// caption follow changes.
			DataContextHandler = new DataContextHandler(this, viewModel);
		}

		/// <summary>
		/// Gets the current <see cref="VocabPlannerTipViewModel"/> from the DataContext
		/// </summary>
		public VocabPlannerTipViewModel ViewModel => (VocabPlannerTipViewModel)DataContext;

		/// <summary>
		/// Gets the <see cref="DataContextHandler"/>
		/// </summary>
		public DataContextHandler DataContextHandler { get; }

		/// <inheritdoc/>
		public void HandleNewDataContext()
		{
			// Nothing to do
		}
	}
}
