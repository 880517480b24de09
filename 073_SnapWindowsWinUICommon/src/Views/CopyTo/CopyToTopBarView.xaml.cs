using System;

using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Snap.Core.ViewModels.CopyTo;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.CopyTo
{
	/// <summary>
	/// Top bar of the CopyTo view.
	/// </summary>
	public sealed partial class CopyToTopBarView : Grid, IDisposable, IDataContextHandlerOwner
	{
		/// <summary>
		/// Margin to preserve around title and buttons.
		/// </summary>
		private const float TitleMargin = 10;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="viewModel">View Model this view uses.</param>
		public CopyToTopBarView(CopyToTopBarViewModel viewModel)
		{
			this.InitializeComponent();

			this.SizeChanged += OnSizeChanged;

			this.DataContextHandler = new DataContextHandler(this, viewModel);
		}

		/// <summary>
		/// Gets this views ViewModel.
		/// </summary>
		public CopyToTopBarViewModel ViewModel => (CopyToTopBarViewModel)this.DataContext;

		/// <inheritdoc/>
		public DataContextHandler DataContextHandler { get; }

		/// <inheritdoc/>
		public void HandleNewDataContext() { }

		/// <inheritdoc/>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		/// <param name="disposing">A value indicating whether this instance should be disposed.</param>
		private void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			this.SizeChanged -= this.OnSizeChanged;

			this.DataContextHandler?.Dispose();
		}

		/// <summary>
		/// Called after the layout has changed size.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			double panelWidth = this.ToApplicationRect().Width;
			double buttonWidth = this.PauseButton.ToApplicationRect().Width;

			// The Viewbox is centred, so a button's width is reserved on both sides to keep the
			// text clear of the left-aligned button. E.g. panel 800, button 100, instruction left
			// margin 0: 800 - 200 - 20 - 0 = 580.
			double maxNewWidth = panelWidth - 2 * buttonWidth - TitleMargin * 2 - this.InstructionBox.Margin.Left;

			// A zero or negative width, such as a panel narrower than its buttons, keeps the
			// previous MaxWidth.
			if (maxNewWidth <= 0)
				return;

			// Only update max width if the change is large enough.
			if (Math.Abs(maxNewWidth - this.InstructionBox.MaxWidth) < 1)
				return;

			// The Uniform Viewbox scales the text down to fit this width.
			this.InstructionBox.MaxWidth = maxNewWidth;
		}
	}
}
