using System.Collections.Generic;
using System.IO;

namespace Snap.Core.IO
{
	/// <summary>
	/// Access to the files and folders the program stores; <see cref="FileStore"/> works on the file system.
	/// TryMove and TryCopy leave an existing target alone unless overwrite is set (as File.Move/File.Copy do).
	/// </summary>
	public interface IFileStore
	{
		void WriteFile(string path, string contents);
		void WriteFile(string path, IEnumerable<byte> contents);
		void WriteFile(string path, System.Action<Stream> writeMethod);
		bool TryReadTextFile(string path, out string contents);
		bool TryReadBinaryFile(string path, out byte[] contents);
		bool TryReadBinaryFile(string path, System.Func<Stream, bool> readMethod);
		System.DateTime GetLastWriteTimeUtc(string path);
		Stream OpenWrite(string path);
		Stream OpenRead(string path);
		bool Exists(string path);
		long GetSize(string path);
		bool TryMove(string from, string to, bool overwrite = false);
		bool TryCopy(string from, string to, bool overwrite = false);
		void DeleteFile(string path);
		void DeleteFolder(string folderPath, bool recursive);
		IEnumerable<string> GetFilesIn(string folderPath);
		IEnumerable<string> GetFoldersIn(string folderPath);
		string PathCombine(string path1, string path2);
		bool FolderExists(string folderPath);
		void EnsureFolderExists(string folderPath);
		string NativePath(string path);
	}
}
