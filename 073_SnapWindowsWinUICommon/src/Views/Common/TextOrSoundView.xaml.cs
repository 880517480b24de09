/*
 * A WinUI view that shows a child audio-playing view for a text-or-sound view model and replaces
 * that child whenever the bound audio view model changes. A static one-way binding description
 * maps the view model's AudioPlayingViewModel onto this view's property of the same name.
 * HandleNewDataContext rebuilds that binding for the current view model. Disposal releases the
 * binding, the child view and the data context handler, and the unconventional mode is passed on
 * to each.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class TextOrSoundView : IUnconventionalDisposable, IDisposable, IDataContextHandlerOwner
    {
        private static readonly Snap.Core.Common.SimpleOneWayBindingDescription<TextOrSoundView, TextOrSoundViewModel> ViewModelBindingDescription;

        private AudioPlayingView _audioPlayingView;

        private Snap.Core.Common.SimpleOneWayBindingContext<TextOrSoundView, TextOrSoundViewModel> _viewModelBinding;

        static TextOrSoundView()
        {
            var description = new Snap.Core.Common.SimpleOneWayBindingDescription<TextOrSoundView, TextOrSoundViewModel>();
            description.Add(v => v.AudioPlayingViewModel, vm => vm.AudioPlayingViewModel);
            ViewModelBindingDescription = description;
        }

        public TextOrSoundView(TextOrSoundViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContextHandler = new DataContextHandler(this, viewModel);
        }


        public AudioPlayingViewModel AudioPlayingViewModel
        {
            get => _audioPlayingView?.ViewModel;
            set
            {
                // The old child is removed from the container and disposed before any replacement
                // is made, so the container holds at most one child. Its dispose mode follows the
                // view model's UnconventionalDisposing flag.
                if (_audioPlayingView != null)
                {
                    AudioPlayingViewContainer.Children.Remove(_audioPlayingView);
                    _audioPlayingView.MaybeUnconventionalDispose(ViewModel.UnconventionalDisposing);
                    _audioPlayingView = null;
                }

                // A null value leaves the container empty, and the getter then returns null.
                if (value == null)
                {
                    return;
                }

                _audioPlayingView = new AudioPlayingView(value);
                AudioPlayingViewContainer.Children.Add(_audioPlayingView);
            }
        }


        public TextOrSoundViewModel ViewModel => (TextOrSoundViewModel)DataContext;

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The previous binding is disposed first so the old view model stops updating this
            // view.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
            // The binding is asked to update immediately, so the child view is built from the new
            // view model straight away.
            _viewModelBinding = new(this, ViewModel, ViewModelBindingDescription, updateImmediately: true);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public void UnconventionalDispose()
        {
            Dispose(disposing: true, unconventionalDispose: true);
        }

        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            // When disposing is false, nothing is released.
            if (!disposing)
            {
                return;
            }

            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
            // The child view receives the same dispose mode as this view.
            _audioPlayingView?.MaybeUnconventionalDispose(unconventionalDispose);
            _audioPlayingView = null;
            DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
        }
    }
}
