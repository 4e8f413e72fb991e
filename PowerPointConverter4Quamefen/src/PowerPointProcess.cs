/*
 * Converts one PowerPoint file into a zip placed next to it. The deck is opened read-only, each
 * slide is exported as a numbered JPEG into a temporary directory, and a JSON file lists the
 * visible slides with their image names and speaker notes before the directory is zipped. RunAsync
 * drives the conversion through the state members of its base class. CreateZipFileAsync runs the
 * blocking PowerPoint work on the thread pool while it polls for cancellation, CreateZipFile owns
 * the temporary files, and GenerateFiles works with PowerPoint and reports progress at each stage.
 */
using GarreNix.PowerPoint;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using GarreNix;
using GarreNix.Extensions;
using PowerPointConverter4Quamefen.Model;

namespace PowerPointConverter4Quamefen
{
    class PowerPointProcess : ProcessBase<PowerPointProcess>
    {
        private const string ResultInfoFileName = @"presen.json";
        private const string SlideImagesOutputSubdirName = null;
        /// <summary>
        /// Has no leading dot, so Path.ChangeExtension turns deck.pptx into deck.quamefen.zip.
        /// </summary>
        private const string ZipFileExtension = @"quamefen.zip";
        /// <summary>
        /// Names each image by its one-based slide position: the slide at index 0 becomes 1.jpg and
        /// index 4 becomes 5.jpg.
        /// </summary>
        private static readonly Func<string, int, string> SlideImageRenameFunc
            = (fileName, i) => $"{i + 1}.jpg";

        /// <summary>
        /// フルパスのファイル名
        /// </summary>
        public string FilePath { get; }
        public PresentationLanguage PresentationLanguage { get; }
        public FileInfo ResultFile { get; private set; }

        public PowerPointProcess(string path, PresentationLanguage presenLang)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            FilePath = FileUtils.NormalizePath(path);
            PresentationLanguage = presenLang;
        }

        /// <summary>
        /// Two processes are equal when their normalized paths match regardless of case, because
        /// both sides are upper-cased with the invariant culture.
        /// </summary>
        public override bool Equals(IProcess<PowerPointProcess> obj)
        {
            if (!(obj is PowerPointProcess)) return false;
            var other = (PowerPointProcess)obj;
            return FilePath.ToUpperInvariant() == other.FilePath.ToUpperInvariant();
        }

        public override async Task<PowerPointProcess> RunAsync()
        {
            // A process that is finished or still running is returned unchanged, so repeated calls
            // never start a second conversion.
            if (IsCompleted || IsProcessing) return this;
            IsProcessing = true;

            try
            {
                var zipFileInfo = new FileInfo(Path.ChangeExtension(FilePath, ZipFileExtension));
                UpdateProgress(null);
                var progress = new Progress<ProgressInfo>(v => UpdateProgress(v));
                var zipTask = CreateZipFileAsync(new FileInfo(FilePath), PresentationLanguage, progress, CancellationToken);
                try
                {
                    // The temporary zip is copied over any existing result file and is released
                    // when the using block ends.
                    using (var tmpZip = await zipTask)
                    {
                        tmpZip.FileInfo.CopyTo(zipFileInfo.FullName, true);
                        ResultFile = zipFileInfo;
                    }
                }
                finally
                {
                    this.SetTaskResult(zipTask);
                }
            }
            catch (Exception e)
            {
                // A fault is recorded only if the process is not already completed, and the
                // exception then passes on to the caller.
                if (!IsCompleted) SetFaulted(e);
                throw e;
            }
            finally
            {
                // Every exit path, failures included, clears the running flag and marks the
                // process completed.
                IsProcessing = false;
                SetCompleted();
            }
            return this;
        }

        public static async Task<TempFile> CreateZipFileAsync(FileInfo pptPath, PresentationLanguage presenLang, IProgress<ProgressInfo> progress, CancellationToken cancellationToken)
        {
            Action<ProgressInfo.ProgressStatus, int, int> report = (status, i, maximum) =>
            {
                progress.Report(new ProgressInfo() { Status = status, Current = i, Maximum = maximum });
            };

            report(ProgressInfo.ProgressStatus.None, -1, 0);

            // A cancelled inner task is turned into a null result rather than an exception. The
            // polling loop below checks the token every 100 ms, so the caller's await ends in
            // cancellation without waiting for the PowerPoint work to finish.
            var mainTask = Task.Run(() => CreateZipFile(pptPath, presenLang, progress, cancellationToken), cancellationToken)
                .ContinueWith(t => t.IsCanceled ? null : t.Result);
            await Task.Run(() =>
            {
                while (!mainTask.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Thread.Sleep(100);
                }
            }, cancellationToken).ConfigureAwait(false);
            return await mainTask;
        }

        private class SlideInfo
        {
            [JsonProperty("page_no")]
            public int SlideNo;
            [JsonProperty("image_file_name")]
            public string ImageFileName;
            [JsonProperty("say_text")]
            public string Notes;
        }

        /// <summary>
        /// Writes a single-line JSON object as UTF-8 text. It holds the presentation name, the
        /// culture name of the chosen language (such as zh-CN) and the slide list.
        /// </summary>
        private static void SaveResultAsJson(string presenName,  PresentationLanguage presenLang, SlideInfo[] result, string jsonPath)
        {
            var jsonString = JsonConvert.SerializeObject(new
            {
                presen_name = presenName,
                presen_lang = presenLang.Value.Name,
                slide_info_list = result,
            }, Formatting.None);
            File.WriteAllText(jsonPath, jsonString, Encoding.UTF8);
        }

        /// <summary>
        /// Returns a temporary zip that the caller owns and must dispose. The working directory
        /// that holds the images and the JSON is disposed here once zipping has finished.
        /// </summary>
        private static TempFile CreateZipFile(FileInfo pptFileInfo, PresentationLanguage presenLang, IProgress<ProgressInfo> progress, CancellationToken cancellationToken)
        {
            Action<ProgressInfo.ProgressStatus, int, int> report = (status, i, maximum) =>
            {
                progress.Report(new ProgressInfo() { Status = status, Current = i, Maximum = maximum });
            };

            report(ProgressInfo.ProgressStatus.None, -1, 0);

            var result = new TempFile();
            var resultFileInfo = result.FileInfo;

            try
            {
                using (var tempDir = new TempDirectory())
                {
                    var tempDirInfo = tempDir.DirectoryInfo;
                    var slideInfos = GenerateFiles(pptFileInfo, tempDirInfo, progress, cancellationToken);

                    var resultJsonPath = Path.Combine(tempDirInfo.FullName, ResultInfoFileName);
                    SaveResultAsJson(Path.GetFileNameWithoutExtension(pptFileInfo.FullName), presenLang, slideInfos, resultJsonPath);

                    // CreateFromDirectory fails if its target already exists, so any file already
                    // at the temporary path is deleted first.
                    if (resultFileInfo.Exists) resultFileInfo.Delete();
                    // Because includeBaseDirectory is true, every entry sits under a folder named
                    // after the temporary directory.
                    ZipFile.CreateFromDirectory(tempDirInfo.FullName, resultFileInfo.FullName, CompressionLevel.Optimal, true);
                }
            }
            catch
            {
                // A failed or cancelled conversion leaves no temporary zip behind.
                result.Dispose();
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns entries for visible slides only, in slide order. Numbering keeps each slide's
        /// original position, so with slide 2 of 3 hidden, page numbers 1 and 3 remain.
        /// </summary>
        private static SlideInfo[] GenerateFiles(FileInfo pptFileInfo, DirectoryInfo outputDir, IProgress<ProgressInfo> progress, CancellationToken cancellationToken)
        {
            var slideInfos = new List<SlideInfo>();
            using (var app = new PowerPointApplication())
            using (var presentation = app.OpenAsReadonly(pptFileInfo.FullName, false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var slides = presentation.GetSlides().ToArray();

                progress.Report(new ProgressInfo()
                {
                    Status = ProgressInfo.ProgressStatus.ImageGenerating,
                    Current = -1,
                    Maximum = slides.Length + 1,
                });

                cancellationToken.ThrowIfCancellationRequested();
                var imageFiles = presentation.SaveSlideImagesAsJpg(
                    outputDir,
                    false,
                    SlideImageRenameFunc
                );

                var progressStatus = ProgressInfo.ProgressStatus.SlideInfoCreating;
                progress.Report(new ProgressInfo()
                {
                    Status = progressStatus,
                    Current = 0,
                    Maximum = slides.Length
                });
                slides.ForEach((slide, i) =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!slide.IsHidden())
                    {
                        slideInfos.Add(new SlideInfo()
                        {
                            SlideNo = i + 1,
                            ImageFileName = imageFiles[i],
                            Notes = NormalizeNotes(slide.GetNotes()),
                        });
                    }
                    // Progress advances for every slide, hidden or not, so the last report shows
                    // the slide count out of the slide count.
                    progress.Report(new ProgressInfo()
                    {
                        Status = progressStatus,
                        Current = i + 1,
                        Maximum = slides.Length,
                    });
                    return true;
                });
            }
            return slideInfos.ToArray();
        }

        private static string NormalizeNotes(string notes)
        {
            // Each carriage return becomes a line feed, so a CRLF pair becomes two line feeds:
            // a\r\nb turns into a\n\nb. Null notes become an empty string.
            return notes?.Replace("\r", "\n") ?? string.Empty;
        }
    }
}
