/*
 * Abstracts file, directory, drive-space and zip-archive operations behind one interface,
 * mirroring the System.IO calls a caller would otherwise make directly.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ServiceApp.Interfaces
{
    public interface IFileSystem
    {
        string GetFolderPath(Environment.SpecialFolder folder);
        long GetAvailableFreeSpace(string driveName);
        long GetDriveTotalSize(string driveName);
        long GetFileLength(string path);
        /// <summary>
        /// The returned ZipArchive is what AddFileToZipArchive takes, so an archive is created
        /// first and entries are added to it; because ZipArchive is IDisposable, the archive is
        /// only finalized on disk once the caller disposes it.
        /// </summary>
        ZipArchive CreateZipArchive(string path);
        void AddFileToZipArchive(ZipArchive archive, string sourceFilePath, string entryName);
        void DeleteFile(string path);
        void DeleteDirectory(string path, bool recursive);
        void WriteAllText(string path, string content, Encoding encoding);
        Task WriteAllTextAsync(string path, string content, Encoding encoding, CancellationToken cancellationToken = default);
        void Copy(string sourceFilePath, string destinationFilePath, bool overwrite);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
        IEnumerable<string> EnumerateDirectories(string path);
        /// <summary>
        /// The UTC variant is unaffected by local time-zone and daylight-saving shifts, which the
        /// local variant below carries.
        /// </summary>
        DateTime GetLastWriteTimeUtc(string path);
        DateTime GetLastWriteTime(string path);
    }
}
