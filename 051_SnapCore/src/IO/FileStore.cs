/*
 * File store backed directly by the local file system, with each member forwarding to a System.IO
 * File, Directory or Path call. The Try-prefixed members catch every exception and report it as
 * false, while the others let System.IO exceptions reach the caller. Paths are used exactly as
 * given, and NativePath returns them unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Snap.Core.IO
{
	/// <summary>
	/// File system implementation of file store.
	/// </summary>
	/// <seealso cref="Snap.Core.IO.IFileStore" />
	public sealed class FileStore : IFileStore
	{
		public void WriteFile(string path, string contents)
		{
			File.WriteAllText(path, contents);
		}

		public void WriteFile(string path, IEnumerable<byte> contents)
		{
			// The sequence is copied into a list before writing, so a lazy sequence is fully
			// enumerated here, before the file is touched.
			File.WriteAllBytes(path, new List<byte>(contents).ToArray());
		}

		/// <summary>
		/// Writes to the file at the specified path through a stream.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="writeMethod"></param>
		public void WriteFile(string path, System.Action<Stream> writeMethod)
		{
			// FileMode.Create truncates an existing file, so only what writeMethod writes remains.
			using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				writeMethod(fileStream);
			}
		}

		public bool TryReadTextFile(string path, out string contents)
		{
			if (!File.Exists(path))
			{
				contents = null;
				return false;
			}

			try
			{
				// The true flag lets the reader choose the encoding from a byte order mark,
				// falling back to UTF-8 when there is none.
				using (var reader = new StreamReader(File.OpenRead(path), true))
				{
					contents = reader.ReadToEnd();
				}

				return true;
			}
			catch
			{
				// If errors happen, the file is necessary missing or actively being written to
				contents = null;
				return false;
			}
		}

		public bool TryReadBinaryFile(string path, out byte[] contents)
		{
			try
			{
				contents = File.ReadAllBytes(path);
			}
			catch
			{
				contents = null;
				return false;
			}
			
			return true;
		}

		public System.DateTime GetLastWriteTimeUtc(string path)
		{
			return File.GetLastWriteTimeUtc(path);
		}

		public bool TryReadBinaryFile(string path, System.Func<Stream, bool> readMethod)
		{
			try
			{
				using (var fileStream = File.OpenRead(path))
				{
					// Exceptions thrown by readMethod itself are also caught below and reported as
					// false, the same as a failure to open the file.
					return readMethod(fileStream);
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// An existing file is not truncated.
		/// </summary>
		public Stream OpenWrite(string path)
		{
			return File.OpenWrite(path);
		}

		public Stream OpenRead(string path)
		{
			return File.OpenRead(path);
		}

		public bool Exists(string path)
		{
			return File.Exists(path);
		}

		public long GetSize(string path)
		{
			// FileInfo.Length throws when the file does not exist, so a caller that is unsure
			// should check Exists first.
			var fileInfo = new FileInfo(path);

			return fileInfo.Length;
		}

		public bool TryMove(string from, string to, bool overwrite)
		{
			try
			{
				// Without overwrite, an existing destination makes File.Move throw, and the catch
				// turns that into false.
				if (overwrite && File.Exists(to))
				{
					File.Delete(to);
				}

				File.Move(from, to);
				
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool TryCopy(string from, string to, bool overwrite)
		{
			try
			{
				File.Copy(from, to, overwrite);
				
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void DeleteFile(string path)
		{
			File.Delete(path);
		}

		public void DeleteFolder(string folderPath, bool recursive)
		{
			// With recursive false, Directory.Delete throws on a folder that still has contents.
			Directory.Delete(folderPath, recursive);
		}

		public IEnumerable<string> GetFilesIn(string folderPath)
		{
			// Only the folder's direct files are listed, as paths prefixed with folderPath;
			// walking subfolders is done in FileStoreExtensions.
			return Directory.GetFiles(folderPath);
		}

		public IEnumerable<string> GetFoldersIn(string folderPath)
		{
			return Directory.GetDirectories(folderPath);
		}

		public string PathCombine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		public bool FolderExists(string folderPath)
		{
			return Directory.Exists(folderPath);
		}

		public void EnsureFolderExists(string folderPath)
		{
			// CreateDirectory also creates any missing parent folders and does nothing when the
			// folder already exists.
			Directory.CreateDirectory(folderPath);
		}

		public string NativePath(string path)
		{
            return path;
		}
	}
}
