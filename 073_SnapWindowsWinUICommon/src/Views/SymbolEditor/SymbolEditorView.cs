/*
 * Hosts the symbol editor as a grid whose toolbar, shortcut bar, image chooser popup and canvas
 * viewport are child views built from the sub-view-models of a SymbolEditorViewModel. A static
 * one-way binding description pairs each sub-view-model with a private setter here, and
 * HandleNewDataContext creates the binding context that feeds those setters. Each setter discards
 * the previous child before building a new one for a non-null value. Key events on the grid go to
 * the canvas view model, and focus is taken back after loading and after the image chooser closes
 * so that those events keep arriving.
 */
namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Input;
    using global::Windows.Foundation;
    using Snap.Core.Common;
    using Snap.Core.ViewModels.Common;
    using Snap.Core.ViewModels.SymbolEditor;
    using Snap.Windows.WinUI.Common.Views.Common;
    using System;
    using System.Linq.Expressions;

    public partial class SymbolEditorView : Grid, IDataContextHandlerOwner, IDisposable
    {
        #region Static Fields and Constants

        /// <summary>
        /// Built once in the static constructor and shared by every instance; each binding context
        /// is created from it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SymbolEditorView, SymbolEditorViewModel>
            _viewModelBindingDescription;

        #endregion

        #region Instance Fields

        private SymbolEditorShortcutBarView _shortcutBarView;

        private SymbolEditorImageChooserView _symbolEditorImageChooserView;

        private SymbolEditorToolbarView _toolbarView;

        private SimpleOneWayBindingContext<SymbolEditorView, SymbolEditorViewModel> _viewModelBinding;

        private SymbolEditorViewport _viewport;

        #endregion

        #region Constructors and Destructors

        static SymbolEditorView()
        {
            // Each pair links a private setter of this view to the same-named property of
            // SymbolEditorViewModel.
            var bindingsDescription = new SimpleOneWayBindingDescription<SymbolEditorView, SymbolEditorViewModel>();
            bindingsDescription.Add(v => v.ToolbarViewModel, vm => vm.ToolbarViewModel);
            bindingsDescription.Add(v => v.ShortcutBarViewModel, vm => vm.ShortcutBarViewModel);
            bindingsDescription.Add(
                v => v.SymbolEditorImageChooserViewModel,
                vm => vm.SymbolEditorImageChooserViewModel);
            bindingsDescription.Add(v => v.CanvasViewModel, vm => vm.CanvasViewModel);
            _viewModelBindingDescription = bindingsDescription;
        }

        public SymbolEditorView(SymbolEditorViewModel seViewModel)
        {
            InitializeComponent();

            // ViewModel casts DataContext, so it is only usable once this handler has set the data
            // context.
            DataContextHandler = new DataContextHandler(this, seViewModel);

            KeyUp += OnKeyUp;
            KeyDown += OnKeyDown;
            Loaded += OnLoaded;
        }

        #endregion

        #region Properties

        public SymbolEditorViewModel ViewModel => (SymbolEditorViewModel)DataContext;

        private SymbolEditorToolbarViewModel ToolbarViewModel
        {
            get => _toolbarView.ViewModel;

            set
            {
                // The old toolbar is removed first, so ToolsContainer holds at most one; a null
                // value leaves it empty.
                if (_toolbarView != null)
                {
                    ToolsContainer.Children.Remove(_toolbarView);
                    _toolbarView = null;
                }

                if (value == null)
                {
                    return;
                }

                _toolbarView = new SymbolEditorToolbarView(value);
                ToolsContainer.Children.Add(_toolbarView);
            }
        }

        private SymbolEditorShortcutBarViewModel ShortcutBarViewModel
        {
            get => _shortcutBarView.ViewModel;

            set
            {
                // Same replace-then-add pattern as the toolbar, applied to ShortcutsContainer.
                if (_shortcutBarView != null)
                {
                    ShortcutsContainer.Children.Remove(_shortcutBarView);
                    _shortcutBarView = null;
                }

                if (value == null)
                {
                    return;
                }

                _shortcutBarView = new SymbolEditorShortcutBarView(value);
                ShortcutsContainer.Children.Add(_shortcutBarView);
            }
        }

        private SeCanvasViewModel CanvasViewModel
        {
            // This getter reads the view model, not the viewport, so the key handlers forward to
            // ViewModel.CanvasViewModel even while the viewport is being replaced.
            get => ViewModel.CanvasViewModel;
            set
            {
                // The slot is cleared before the reference is dropped; a null value leaves the
                // editor area empty.
                if (_viewport != null)
                {
                    EditorViewport.Child = null;
                    _viewport = null;
                }

                if (value == null)
                {
                    return;
                }

                _viewport = new SymbolEditorViewport(value);
                EditorViewport.Child = _viewport;
            }
        }

        private SymbolEditorImageChooserViewModel SymbolEditorImageChooserViewModel
        {
            get => _symbolEditorImageChooserView?.ViewModel;

            set
            {
                if (_symbolEditorImageChooserView != null)
                {
                    // The callback is read before disposal so it can still run afterwards; the
                    // order is hide, dispose, clear the field, run the callback, then refocus.
                    var actionAfterClose = _symbolEditorImageChooserView?.ViewModel?.ActionAfterClose;

                    _symbolEditorImageChooserView.Hide();
                    _symbolEditorImageChooserView.Dispose();
                    _symbolEditorImageChooserView = null;
                    actionAfterClose?.Invoke();

                    OnModalClosed();
                }

                if (value == null)
                {
                    return;
                }

                // The popup is anchored to the AddImageButton inside the shortcut bar, so the
                // lookup relies on that bar already being in ShortcutsContainer.
                _symbolEditorImageChooserView = new SymbolEditorImageChooserView(value, this.GetParentWindow());
                _symbolEditorImageChooserView.ShowAt(DependencyObjectExtensions.FindChild(ShortcutsContainer, "AddImageButton"));
            }
        }

        #endregion

        #region Interface Implementations

        #region IDataContextHandlerOwner

        public DataContextHandler DataContextHandler { get; }

        #endregion

        #endregion

        #region Public Methods and Operators

        public void HandleNewDataContext()
        {
            // The earlier binding is disposed so that a replaced data context keeps no link to the
            // old view model.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;

            // Create new binding
            _viewModelBinding =
                new SimpleOneWayBindingContext<SymbolEditorView, SymbolEditorViewModel>(this, ViewModel, _viewModelBindingDescription, true);

            // ColorButton: ViewModel.GetColorPanelDialogSource
            ViewModel.GetColorPanelDialogSource =
                () => new PopoverDialogSource(ShortcutsContainer.FindChild("ColorButton"));
        }

        #endregion

        #region Methods

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Focus is queued on the dispatcher rather than set immediately, so it happens after the
        /// current close work; holding focus keeps KeyUp and KeyDown reaching this grid.
        /// </summary>
        private void OnModalClosed()
        {
            DispatcherQueue.TryEnqueue(
                () => { Focus(FocusState.Programmatic); });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DispatcherQueue.TryEnqueue(
                () => { Focus(FocusState.Programmatic); });
        }

        private void OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            // The null-conditional skips forwarding when the view model has no canvas view model.
            CanvasViewModel?.OnKeyUp(e.ToEditorKeyEvent());
        }

        private void OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            CanvasViewModel?.OnKeyDown(e.ToEditorKeyEvent());
        }

        private void Dispose(bool disposing)
        {
            // Work is done only on the explicit path, because Dispose() suppresses finalization.
            if (!disposing)
            {
                return;
            }

            KeyUp -= OnKeyUp;
            KeyDown -= OnKeyDown;

            // The binding is released before the data context handler.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
            DataContextHandler?.Dispose();
        }

        #endregion
    }
}
