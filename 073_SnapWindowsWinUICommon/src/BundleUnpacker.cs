/*
 * Copies a voice bundle shipped in the app package's Assets/Data folder into the app's local data
 * folder, once per install. A breadcrumb JSON file marks completion: the Voices folder tree is
 * copied first and the breadcrumb last, so finding the breadcrumb in local storage means an
 * earlier copy finished. Every Windows storage call is made synchronous by blocking on its task,
 * so the calling thread waits for the whole copy.
 */
using System;
using MvvmCross.Core;
using Windows.ApplicationModel;
using Windows.Storage;
using IOPath = System.IO.Path;
using System.IO;

namespace Snap.Windows.WinUI.Common
{
    public static class BundleUnpacker
    {
        private static readonly string VoiceBreadcrumbFileName = "VoiceBundle_v1_0.json";
        private static readonly string VoicesFolderName = "Voices";

        /// <summary>
        /// Voices are the only bundle this entry point handles.
        /// </summary>
        public static void UnpackBundleFilesIfNecessary()
        {
            UnpackVoicesIfNecessary();
        }
        
        private static void UnpackVoicesIfNecessary()
        {
            var destFolderPath = ApplicationData.Current.LocalFolder.Path;
            var assetFolderPath = IOPath.Combine(Package.Current.InstalledLocation.Path, "Assets", "Data");
            // A plain file-system check runs first, so a later launch returns before opening any
            // storage folder.
            if (File.Exists(IOPath.Combine(destFolderPath, VoiceBreadcrumbFileName)))
            {
                // Already unpacked
                return;
            }
            var assetFolder = StorageFolder.GetFolderFromPathAsync(assetFolderPath).AsTask().Result;
            // If the package has no breadcrumb, there is no bundle to copy and nothing is written.
            if (!(assetFolder.TryGetItemAsync(VoiceBreadcrumbFileName).AsTask().Result is StorageFile voiceBundleFile))
            {
                // Not included in the application, this is fine, we don't need to make one.
                return;
            }

            var destFolder = StorageFolder.GetFolderFromPathAsync(destFolderPath).AsTask().Result;
            if (destFolder.TryGetItemAsync(VoiceBreadcrumbFileName).AsTask().Result is StorageFile)
            {
                // HUH? This shouldn't happen since we checked that the file exists in physically exists.
                return;
            }

            // Without a Voices asset folder the breadcrumb is never copied, so the next launch
            // checks again.
            if (!(assetFolder.TryGetItemAsync(VoicesFolderName).AsTask().Result is StorageFolder voiceAssetFolder))
            {
                return;
            }

            var destVoiceFolder = GetOrCreateFolder(destFolder, VoicesFolderName);
            try
            {
                CopyFolderRecursively(voiceAssetFolder, destVoiceFolder);
                // The breadcrumb is copied after the folder tree, so an interrupted copy leaves no
                // breadcrumb and the copy is retried on a later launch.
                voiceBundleFile.CopyAsync(destFolder).AsTask().Wait();
            }
            catch (Exception)
            {
                // Probably locked by another process which we don't care about.
                // We will use whatever someone else is doing / has done.
            }
        }

        private static void CopyFolderRecursively(StorageFolder sourceFolder, StorageFolder destFolder)
        {
            foreach (var file in sourceFolder.GetFilesAsync().AsTask().Result)
            {
                // Files with the same name are overwritten, so a retry after a partial copy
                // replaces any files it left behind.
                file.CopyAsync(destFolder, file.Name, NameCollisionOption.ReplaceExisting).AsTask().Wait();
            }
            foreach (var folder in sourceFolder.GetFoldersAsync().AsTask().Result)
            {
                var nextDestFolder = GetOrCreateFolder(destFolder, folder.Name);
                CopyFolderRecursively(folder, nextDestFolder);
            }
        }

        /// <summary>
        /// Reuses an existing folder with that name and creates one only when TryGetItemAsync finds
        /// no folder.
        /// </summary>
        private static StorageFolder GetOrCreateFolder(StorageFolder containerFolder, string newFolderName)
        {
            return (containerFolder.TryGetItemAsync(newFolderName).AsTask().Result as StorageFolder)
                ?? (containerFolder.CreateFolderAsync(newFolderName).AsTask().Result);
        }
    }
}
