using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Import Sound Dialog View.
    /// </summary>
    public sealed partial class ImportSoundDialogView : SnapDialog
    {
        /// <summary>
        /// Translates ViewModel elements into UI elements.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ImportSoundDialogView, ImportSoundDialogViewModel> BindingDescription;

        /// <summary>
        /// These should stay in step with the formats listed in InitializeBindings.
        /// </summary>
        private static readonly List<string> _validExtensions = new() { ".aac", ".m4a", ".mp3", ".wav", ".wma", };

        private SimpleOneWayBindingContext<ImportSoundDialogView, ImportSoundDialogViewModel> _bindingContext;
        private string _fileLocation;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSoundDialogView"/> class.
        /// </summary>
        /// <param name="viewModel">The View Model used with this View.</param>
        public ImportSoundDialogView(ImportSoundDialogViewModel viewModel)
            : base("SnapContentDialogStyle")
        {
            this.InitializeComponent();
            DataContextHandler.DataContext = viewModel;
            this.BrowseCommand = new MvxAsyncCommand(this.OnBrowseCommand);
        }

        /// <summary>
        /// Initializes static members of the <see cref="ImportSoundDialogView"/> class.
        /// </summary>
        static ImportSoundDialogView()
        {
            var bindingDesc = new SimpleOneWayBindingDescription<ImportSoundDialogView, ImportSoundDialogViewModel>();
            // The view's FileLocation is fed one way from the view model; the setter below then
            // shortens it for display.
            bindingDesc.Add(v => v.FileLocation, vm => vm.FileLocation);
            BindingDescription = bindingDesc;
        }

        /// <summary>
        /// Gets the Browse command.
        /// </summary>
        public IMvxCommand BrowseCommand { get; }

        /// <summary>
        /// Gets or sets the dialog title.
        /// </summary>
        public string DialogTitle { get; set; }

        /// <summary>
        /// Gets or sets the file location.
        /// </summary>
        public string FileLocation
        {
            get => _fileLocation;
            set
            {
                // Skipping equal values avoids re-running the measure-and-trim pass on the text
                // box.
                if (string.Equals(_fileLocation, value))
                {
                    return;
                }

                _fileLocation = value;

                SetTextBoxTextWithBeginningEllipsis(FileLocationTextBox, _fileLocation);
            }
        }

        /// <summary>
        /// Gets the View Model.
        /// </summary>
        public ImportSoundDialogViewModel ViewModel => (ImportSoundDialogViewModel)DataContext;

        /// <inheritdoc/>
        protected override void InitializeBindings()
        {
            base.InitializeBindings();

            // Disposing the previous context first means repeated calls never leave two live
            // bindings to the view model.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<ImportSoundDialogView, ImportSoundDialogViewModel>(this, ViewModel, BindingDescription, true);

            // MP3 and M4A go in the transcode list; WAV, WMA and AAC go in the pass-through list.
            this.ViewModel.ToTranscode = new List<AudioDataType> { AudioDataType.Mp3, AudioDataType.M4a };
            this.ViewModel.NoTranscode = new List<AudioDataType> { AudioDataType.Wav, AudioDataType.Wma, AudioDataType.Aac };
        }

        /// <inheritdoc/>
        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            base.OnLoaded(sender, routedEventArgs);
            // Focus starts on Browse because picking a file is the first step.
            this.BrowseButton.SafeFocus(FocusState.Programmatic);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the Browse command by letting the user pick an audio file.
        /// </summary>
        private async Task OnBrowseCommand()
        {
            // The earlier selection's stream provider and error are cleared before picking, so a
            // cancelled pick leaves no provider.
            ViewModel.AudioFileInputStreamProvider = null;
            ViewModel.ErrorText = null;
            FileOpenPicker openPicker = new FileOpenPicker();

            openPicker.ViewMode = PickerViewMode.List;

            // Start from the documents library
            openPicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;

            // Initialize picker for current Window
            openPicker.InitializeForWindow(this.GetParentWindow());

            // The picker needs at least one filter entry.
            foreach (var extension in _validExtensions)
            {
                openPicker.FileTypeFilter.Add(extension);
            }

            StorageFile file = await openPicker.PickSingleFileAsync();

            if (file == null)
            {
                return;
            }

            this.ViewModel.FileLocation = file.Path;
            this.ViewModel.FileName = file.Name;
            // Each call opens a new read stream; nothing is opened until the view model invokes
            // it.
            this.ViewModel.AudioFileInputStreamProvider = () => file.OpenStreamForReadAsync();
        }

        private static void SetTextBoxTextWithBeginningEllipsis(global::Microsoft.UI.Xaml.Controls.TextBox targetTextBox, string text)
        {
            // Initialize TextBox with the complete text
            targetTextBox.Text = text ?? string.Empty;

            // Measure the TextBox with complete text
            targetTextBox.Measure(new global::Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));

            // Is the text too wide to fit? 
            if (targetTextBox.DesiredSize.Width > targetTextBox.ActualWidth)
            {
                char[] textChars = text.ToCharArray();

                var sbNewText = new StringBuilder();

                // Start with the end elipsis.
                sbNewText.Append(@"...");

                int charIndex;
                // Characters are added from the right, so the end of the path (the file name) is
                // what stays visible.
                for (charIndex = textChars.Length - 1; charIndex >= 0; charIndex--)
                {
                    // Add new character from to the left of the string
                    sbNewText.Insert(0, textChars[charIndex]);

                    // Set the text to see if it still fits
                    targetTextBox.Text = sbNewText.ToString();

                    // Measure again to see if we are now too long
                    targetTextBox.Measure(new global::Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));

                    // Are we too long?
                    if (targetTextBox.DesiredSize.Width > targetTextBox.ActualWidth)
                    {
                        // Exceeded limit.
                        break;
                    }
                }

                // Construct new . . . + ABC string
                targetTextBox.Text = @"..." + text.Substring(charIndex + 1);
            }
        }
    }
}
