using System;
using System.IO;

namespace GarreNix
{
    /// <summary>
    /// A new empty temporary file, deleted on Dispose.
    /// </summary>
    public class TempFile : IDisposable
    {
        public FileInfo FileInfo { get; } = new FileInfo(Path.GetTempFileName());

        public void Dispose()
        {
            FileUtils.DeleteFile(FileInfo.FullName);
        }
    }

    /// <summary>
    /// A new empty temporary folder, deleted with its contents on Dispose.
    /// </summary>
    public class TempDirectory : IDisposable
    {
        public DirectoryInfo DirectoryInfo { get; }
            = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        public void Dispose()
        {
            FileUtils.DeleteDirectory(DirectoryInfo.FullName);
        }
    }
}
