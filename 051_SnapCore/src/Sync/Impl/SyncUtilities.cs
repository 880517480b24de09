using System;
using System.IO;
using Snap.Core.Ioc;
using Snap.Core.IO;
using System.IO.Compression;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Provides utility functions associated with both Push and Pull operations.
    /// </summary>
    public static class SyncUtilities
    {
        /// <summary>
        /// Read the input file and use GZipStream to compress the file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="outputPath"></param>
        // ReSharper disable once MemberCanBePrivate.Global
        public static void DeflateFile(string path, string outputPath, bool forceCompression = false)
        {
            // CreateNew throws if outputPath already exists, so an earlier output file is never
            // overwritten.
            using (var writeStream = new FileStream(outputPath, FileMode.CreateNew))
            {
                DeflateFile(path, writeStream, forceCompression);
            }
        }

        /// <summary>
        /// Using Gzip, compress an input file at the specified path, and write the results to provided stream.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="outputStream"></param>
        /// <param name="forceCompression"></param>
        public static void DeflateFile(string path, Stream outputStream, bool forceCompression = false)
        {
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            using (var uncompressedStream = fileStore.OpenRead(path))
            {
                DeflateFile(uncompressedStream, outputStream, forceCompression);
            }
        }

        /// <summary>
        /// Using gzip, compress the input stream, and write the results to provided stream.
        /// </summary>
        /// <param name="uncompressedStream"></param>
        /// <param name="outputStream"></param>
        /// <param name="forceCompression"></param>
        public static void DeflateFile(Stream uncompressedStream, Stream outputStream, bool forceCompression = false)
        {
            // Disposing the GZipStream writes the gzip trailer, so the copy must finish inside
            // this block before the output is rewound. leaveOpen is true so the caller's stream
            // stays usable afterwards. forceCompression false still writes gzip framing, just with
            // no compression; true uses Fastest.
            using (var compressor = new GZipStream(outputStream, forceCompression ? CompressionLevel.Fastest : CompressionLevel.NoCompression, true))
            {
                uncompressedStream.CopyTo(compressor);
            }
            // Rewinds so the caller can read the compressed result from the start. This needs a
            // seekable output stream.
            outputStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Read the input compressed file and use GZipStream to uncompress the file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="outputPath"></param>
        public static void InflateFile(string path, string outputPath)
        {
            // Open throws if the compressed file does not exist.
            using (var compressed = new FileStream(path, FileMode.Open))
            {
                InflateFile(compressed, outputPath);
            }
        }

        /// <summary>
        /// Read the provided compressed stream and use GZipStream to uncompress the contents directly
        /// into the file at the specified path.
        /// </summary>
        /// <param name="compressedStream"></param>
        /// <param name="outputPath"></param>
        public static void InflateFile(Stream compressedStream, string outputPath)
        {
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            using (var outputStream = fileStore.OpenWrite(outputPath))
            {
                InflateFile(compressedStream, outputStream);
            }
        }

        /// <summary>
        /// The stream from writeStreamProvider is owned and disposed here. It is opened before the
        /// compressed input, so it exists even if opening the input then fails.
        /// </summary>
        public static void InflateFile(string compressedFilePath, Func<Stream> writeStreamProvider )
        {
            using ( var outputStream = writeStreamProvider.Invoke() )
            {
                var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
                using ( var stream = fileStore.OpenRead( compressedFilePath ) )
                {
                    InflateFile( stream, outputStream );
                }
            }
        }

        /// <summary>
        /// Read the provided compressed stream and use GZipStream to uncompress the contents directly
        /// into the output stream.
        /// </summary>
        /// <param name="compressedStream"></param>
        /// <param name="outputStream"></param>
        public static void InflateFile(Stream compressedStream, Stream outputStream)
        {
            // leaveOpen is true, so the caller still owns compressedStream. Unlike DeflateFile,
            // the output is not rewound.
            using (var decompressor = new GZipStream(compressedStream, CompressionMode.Decompress, true))
            {
                decompressor.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// This is the method to decide when the sync part is big enough to meet the threshold when emergency Vacuum is needed.
        /// </summary>
        /// <param name="compressedChangeSetSize"></param>
        /// <returns></returns>
        public static bool ShouldVacuumSyncDocument( double compressedChangeSetSize ) 
        {
            // Strictly greater: exactly 200000.0 returns false and 200000.5 returns true.
            return compressedChangeSetSize > 200000.0;
        }
    }
}
