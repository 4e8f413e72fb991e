/*
 * Runs one upload of a file with the stored credentials, publishing Uploading progress from 0 to
 * 100 and keeping the server's response text. The file is deleted when the process is disposed.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace PowerPointConverter4Quamefen {
  internal class UploadProcess : ProcessBase<UploadProcess> {
    public FileInfo FileInfo { get; }

    public UploadProcess(FileInfo fileInfo) {
      this.FileInfo = fileInfo;
    }

    protected override void Dispose(bool disposing) {
      try {
        if (this.FileInfo != null && this.FileInfo.Exists)
          this.FileInfo?.Delete();
      } catch {
      }
      base.Dispose(disposing);
    }

    public override bool Equals(IProcess<UploadProcess> other) {
      return false;
    }

    public string Response { get; private set; }

    public override async Task<UploadProcess> RunAsync() {
      // A process runs at most once; later calls return it unchanged.
      if (this.IsCompleted || this.IsProcessing)
        return this;
      this.IsProcessing = true;
      try {
        ProgressInfo.ProgressStatus progressStatus = ProgressInfo.ProgressStatus.Uploading;
        this.UpdateProgress(new ProgressInfo {
          Status = progressStatus
        });
        // Progress<int> captures the current synchronization context, so reports reach UI
        // subscribers on that context.
        Progress<int> progress = new Progress<int>(v => this.UpdateProgress(new ProgressInfo {
          Status = progressStatus,
          Current = v,
          Maximum = 100
        }));
        ApiAuthInfo authInfo = ApiAuthInfoStorage.Instance.AuthInfo;
        using (ApiClient api = new ApiClient(authInfo)) {
          Task<string> task = api.UploadFileAsync(this.FileInfo, progress, this.CancellationToken);
          try {
            this.Response = await task;
          } finally {
            // Runs even when the await throws, so the cancel and fault flags are set before the
            // exception reaches the caller.
            this.SetTaskResult<string>(task);
          }
        }
      } finally {
        this.IsProcessing = false;
        this.SetCompleted();
      }
      return this;
    }
  }
}
