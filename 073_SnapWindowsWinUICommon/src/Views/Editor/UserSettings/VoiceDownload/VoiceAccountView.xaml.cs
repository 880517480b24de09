#pragma warning disable 1591

using System;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Class VoiceAccountView.
    /// Implements the <see cref="Microsoft.UI.Xaml.Controls.UserControl" />
    /// Implements the <see cref="IDataContextHandlerOwner" />
    /// </summary>
    /// <seealso cref="Microsoft.UI.Xaml.Controls.UserControl" />
    /// <seealso cref="IDataContextHandlerOwner" />
    public sealed partial class VoiceAccountView : global::Microsoft.UI.Xaml.Controls.UserControl, IDataContextHandlerOwner, global::Snap.Core.ViewModels.Common.IUnconventionalDisposable
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="VoiceAccountView"/> class.
        /// </summary>
        public VoiceAccountView() : base()
        {
            // Must run before anything else so the XAML elements exist before the view-model
            // constructor below assigns DataContextHandler.
            InitializeComponent();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VoiceAccountView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public VoiceAccountView(global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.VoiceAccountViewModel viewModel) : this()
        {
            // Only this constructor sets DataContextHandler, which is get-only. After the
            // parameterless constructor it stays null, and reading ViewModel then throws
            // NullReferenceException.
            DataContextHandler = new DataContextHandler(this, viewModel);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the control's ViewModel.
        /// />
        /// </summary>
        /// <value>The view model.</value>
        public global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.VoiceAccountViewModel ViewModel
        {
            // A data context of any other type throws InvalidCastException here; null passes
            // through as null.
            get => (global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.VoiceAccountViewModel)DataContextHandler.DataContext;
            set => DataContextHandler.DataContext = value;
        }
        /// <summary>
        /// Gets the data context handler.
        /// </summary>
        /// <value>The data context handler.</value>
        public DataContextHandler DataContextHandler { get; }
        #endregion
        #region IDataContextHandlerOwner
        /// <summary>
        /// Handles the new data context.
        /// </summary>
        public void HandleNewDataContext()
        {
        }
        #endregion
        #region IDisposable Handling
        /// <inheritdoc/>
        public void Dispose()
        {
            // Both Dispose() and UnconventionalDispose() reach the private overload with disposing
            // true; only this path also suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ///<inheritdoc />
        public void UnconventionalDispose() => Dispose(disposing: true, unconventionalDispose: true);

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// />
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        /// <param name="unconventionalDispose">if set to <c>true</c> [uncoventional dispose]. </param>
        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            if(disposing)
            {
                // The null-conditional covers a view built with the parameterless constructor,
                // where no handler exists. The flag is false from Dispose() and true from
                // UnconventionalDispose().
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }
        #endregion
    }
}
