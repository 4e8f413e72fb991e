/*
 * Queue item for a file path, normalized on construction so that equality checks compare
 * consistent paths.
 */
using GarreNix;
using System;
using System.IO;

namespace PowerPointConverter4Quamefen {
  internal class FilePathQueueItem : IQueueItem, IDisposable {
    public string FilePath { get; }

    public FileInfo FileInfo { get; }

    public FilePathQueueItem(string path) {
      if (path == null)
        throw new ArgumentNullException(nameof (path));
      this.FilePath = FileUtils.NormalizePath(path);
      this.FileInfo = new FileInfo(this.FilePath);
    }

    public FilePathQueueItem(FileInfo info) {
      if (info == null)
        throw new ArgumentNullException(nameof (info));
      this.FileInfo = info;
      this.FilePath = FileUtils.NormalizePath(info.FullName);
    }

    public void Dispose() {
    }

    /// <summary>
    /// Returns true only for a PowerPointProcess whose path matches this one, ignoring case through
    /// an upper-invariant comparison; any other item type, including null, gives false.
    /// </summary>
    public bool Equals(IQueueItem obj) {
      PowerPointProcess process = obj as PowerPointProcess;
      return !(process == null) && this.FilePath.ToUpperInvariant() == process.FilePath.ToUpperInvariant();
    }
  }
}
