/*
 * Provides the local-file step of page set creation: it offers only the parent picker's page set
 * extension and writes the chosen file's path and stream provider back to the parent. Setting the
 * provider there resets the parent's validation and refreshes its Next state and file text.
 */
using static Snap.Core.EntityModel.PageSetUtilities;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor.ImportExport;
using System;
using System.IO;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class CreatePageSetLocalFileViewModel : ImportPackageLocalFileViewModel
    {
        public CreatePageSetLocalFileViewModel(CreatePageSetPickerViewModel parentViewModel) :
            base(new[] { parentViewModel.PageSetFileExtension },
                filePath => SetFilePath(parentViewModel, filePath),
                streamProvider => SetFileStreamProvider(parentViewModel, streamProvider))
        {

        }

        #region Base overrides

        /// <summary>
        /// Shown when no page set file is available to pick.
        /// </summary>
        protected override string GetNoPackagesAvailableText() => Strings.NoPageSetsAvailable;

        #endregion

        private static void SetFilePath(CreatePageSetPickerViewModel parentViewModel, string filePath)
        {

            parentViewModel.LocalFilePath = filePath;
        }

        private static void SetFileStreamProvider(CreatePageSetPickerViewModel parentViewModel, Func<Stream> streamProvider)
        {
            parentViewModel.LocalFileStreamProvider = streamProvider;
        }
    }
}
