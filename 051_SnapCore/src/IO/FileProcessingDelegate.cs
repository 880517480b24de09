/*
 * A filter for folder walks that accepts every folder and file; subclasses override the two
 * predicates to prune the walk, and file reads go through a file store taken from the container.
 */
using System.IO;
using Snap.Core.Ioc;

namespace Snap.Core.IO
{
    public class FileProcessingDelegate
    {
        private IFileStore _fileStore;

        /// <summary>
        /// Resolved on first access and then cached, so type registration in CoreIoc must be
        /// complete before the first OpenReadStream call, or resolution throws.
        /// </summary>
        private IFileStore FileStore => _fileStore ?? (_fileStore = CoreIoc.Provider.Resolve<IFileStore>());

        public virtual bool ProcessFolder(string folderName)
        {
            return true;
        }

        public virtual bool ProcessFile(string fileName)
        {
            return true;
        }

        public virtual Stream OpenReadStream(string filePath)
        {
            return FileStore.OpenRead(filePath);
        }
    }
}
