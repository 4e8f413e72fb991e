/*
 * One conversion request: a PowerPoint file with its language, or a ready zip file, plus the
 * conversion and upload processes created for it. Factory methods and chainable setters fill it
 * in. Disposing it disposes both processes, and disposing the upload process deletes its file.
 */
using System;
using System.IO;

namespace PowerPointConverter4Quamefen {
  internal class RequestUnit : IQueueItem, IDisposable {
    public FileInfo PptFile { get; private set; }

    public Model.PresentationLanguage PresentationLanguage { get; private set; }

    public FileInfo ZipFile { get; private set; }

    public PowerPointProcess ConvertProcess { get; set; }

    public UploadProcess UploadProcess { get; set; }

    public void Dispose() {
      this.ConvertProcess?.Dispose();
      this.UploadProcess?.Dispose();
    }

    public RequestUnit SetPptFile(System.IO.FileInfo pptFile, Model.PresentationLanguage presenLang) {
      if (pptFile == null)
        throw new ArgumentNullException(nameof (pptFile));
      this.PptFile = pptFile;
      this.PresentationLanguage = presenLang;
      return this;
    }

    public RequestUnit SetZipFile(System.IO.FileInfo zipFile) {
      if (zipFile == null)
        throw new ArgumentNullException(nameof (zipFile));
      this.ZipFile = zipFile;
      return this;
    }

    public static RequestUnit CreateWithPptFile(System.IO.FileInfo pptFile, Model.PresentationLanguage presenLang) {
      if (pptFile == null)
        throw new ArgumentNullException(nameof (pptFile));
      return new RequestUnit().SetPptFile(pptFile, presenLang);
    }

    public static RequestUnit CreateWithZipFile(System.IO.FileInfo zipFile) {
      if (zipFile == null)
        throw new ArgumentNullException(nameof (zipFile));
      return new RequestUnit().SetZipFile(zipFile);
    }

    /// <summary>
    /// Units match only when both have a ConvertProcess and those processes compare equal; a unit
    /// without one never matches another and so is never rejected as a duplicate.
    /// </summary>
    public bool Equals(IQueueItem obj) {
      RequestUnit other = obj as RequestUnit;
      return other != null && this.ConvertProcess != null && other.ConvertProcess != null && this.ConvertProcess.Equals(other.ConvertProcess);
    }
  }
}
