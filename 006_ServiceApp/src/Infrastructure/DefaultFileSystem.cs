/*
 * Implements IFileSystem by passing each call straight to System.IO, DriveInfo, FileInfo and
 * ZipFile, so code written against the interface can be given another implementation.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Service.Sdk.Interface;
using ServiceApp.Interfaces;

namespace ServiceApp.Infrastructure;

public class DefaultFileSystem : IFileSystem
{
    public string GetFolderPath(Environment.SpecialFolder folder) =>
        Environment.GetFolderPath(folder);

    /// <summary>
    /// driveName must name a drive that DriveInfo accepts; both sizes are in bytes.
    /// </summary>
    public long GetAvailableFreeSpace(string driveName) =>
        new DriveInfo(driveName).AvailableFreeSpace;
    public long GetDriveTotalSize(string driveName) =>
        new DriveInfo(driveName).TotalSize;
    public long GetFileLength(string path) =>
        new FileInfo(path).Length;

    /// <summary>
    /// Create mode makes a new file and fails if one already exists; the caller owns the archive
    /// and must dispose it to finish writing the file.
    /// </summary>
    public ZipArchive CreateZipArchive(string path) =>
        ZipFile.Open(path, ZipArchiveMode.Create);

    public void AddFileToZipArchive(ZipArchive archive, string sourceFilePath, string entryName) =>
        archive.CreateEntryFromFile(sourceFilePath, entryName, CompressionLevel.Optimal);

    /// <summary>
    /// File.Delete does not throw when the file is missing.
    /// </summary>
    public void DeleteFile(string path) =>
        File.Delete(path);

    /// <summary>
    /// With recursive false, a non-empty directory makes Directory.Delete throw.
    /// </summary>
    public void DeleteDirectory(string path, bool recursive) =>
        Directory.Delete(path, recursive);

    public void WriteAllText(string path, string content, Encoding encoding) =>
        File.WriteAllText(path, content, encoding);

    public Task WriteAllTextAsync(string path, string content, Encoding encoding,
        CancellationToken cancellationToken = default) =>
        File.WriteAllTextAsync(path, content, encoding, cancellationToken);

    public void Copy(string sourceFilePath, string destinationFilePath, bool overwrite) =>
        File.Copy(sourceFilePath, destinationFilePath, overwrite);

    public bool FileExists(string path) =>
        File.Exists(path);

    public bool DirectoryExists(string path) =>
        Directory.Exists(path);

    public void CreateDirectory(string path) =>
        Directory.CreateDirectory(path);

    /// <summary>
    /// Paths are produced lazily as the caller iterates.
    /// </summary>
    public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) =>
        Directory.EnumerateFiles(path, searchPattern, searchOption);

    public IEnumerable<string> EnumerateDirectories(string path) =>
        Directory.EnumerateDirectories(path);

    public DateTime GetLastWriteTimeUtc(string path) =>
        File.GetLastWriteTimeUtc(path);

    /// <summary>
    /// Returns local time, unlike the UTC variant above.
    /// </summary>
    public DateTime GetLastWriteTime(string path) => File.GetLastWriteTime(path);
}
