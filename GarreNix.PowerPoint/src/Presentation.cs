/*
 * Wraps one opened PowerPoint deck and exports its slides as JPG images. SaveSlideImagesAsJpg
 * empties or creates the output directory, saves through PowerPoint's JPG export, sorts the
 * produced files by the number in their names, renames them, and deletes hidden slides' images
 * unless told to keep them. The returned array follows slide order and holds null where a hidden
 * slide's image was removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using GarreNix.Extensions;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace GarreNix.PowerPoint
{
    /// <summary>
    /// Owns one opened deck; disposal closes it and releases the COM object, if it is one.
    /// </summary>
    public class Presentation : IDisposable
    {
        /// <summary>
        /// Captures the first run of digits that follows non-digits, e.g. Slide12.JPG gives 12, so
        /// images sort by number.
        /// </summary>
        private static readonly Regex ImageFileNumberRegex = new Regex(@"[^\d]+(\d+)");

        public Microsoft.Office.Interop.PowerPoint.Presentation Raw { get; private set; }
        public Slides Slides => Raw.Slides;

        public IEnumerable<Slide> GetSlides()
        {
            return Raw.Slides.Cast<Slide>();
        }

        public Presentation(Microsoft.Office.Interop.PowerPoint.Presentation pres)
        {
            Raw = pres;
        }

        ~Presentation()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (Raw != null)
            {
                // Close throws when the deck was already closed or its application has quit; from
                // the finalizer thread that would end the process.
                try
                {
                    Raw.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"{ex}");
                }
                // Drops the runtime wrapper's reference to the deck. Raw is then nulled, so a
                // second Dispose does nothing.
                if (Marshal.IsComObject(Raw)) Marshal.FinalReleaseComObject(Raw);
                Raw = null;
                GC.Collect();
            }
        }

        public string[] SaveSlideImagesAsJpg(
            DirectoryInfo outputDir
            , bool includesHiddenSlides = false
            , Func<string, int, string> renameFunc = null)
        {
            // このメソッドは，出力先ディレクトリを削除る．危ないぞ．
            if (outputDir.Exists)
                outputDir.CleanDirectory();
            else
            {
                outputDir.Create();
                System.Diagnostics.Trace.WriteLine($"Created directory: {outputDir}");
            }

            var outputPath = outputDir.FullName;
            var saveAsPath = outputPath;

            DirectoryInfo tempDir = null;
            // ppSaveAsJPG においては，拡張子があったら，ディレクトリと解釈する為，
            // 出力パスに拡張子があったら，一時出力先ディレクトリに出力
            // その後，outputDir に移す
            if (Path.HasExtension(saveAsPath))
            {
                tempDir = outputDir.CreateSubdirectory("_");
                saveAsPath = tempDir.FullName;
            }

            Raw.SaveAs(saveAsPath, PpSaveAsFileType.ppSaveAsJPG, MsoTriState.msoTriStateMixed);

            // 一時出力先ディレクトリから移動させる
            if (tempDir != null)
            {
                tempDir.EnumerateFiles()
                    .ForEach(fi =>
                    {
                        File.Move(fi.FullName, Path.Combine(outputPath, fi.Name));
                    });
                // 一時出力先ディレクトリをごっそり削除する
                tempDir.Delete();
            }

            // Sorted by number, not by text: Slide10 comes after Slide2, so position i matches
            // slide i + 1 and the hidden-slide step below can index by slide.
            var outputFileNames = new List<string>(outputDir.EnumerateFiles()
                .OrderBy(o => { return int.Parse(ImageFileNumberRegex.Match(o.Name).Groups[1].Value); })
                .Select(o => o.Name)
            );

            // リネーメ
            outputFileNames = outputFileNames.Select((fileName, i) =>
            {
                // The extension is forced to jpg. renameFunc receives that name and the zero-based
                // position, and a null result keeps the name. ToList below runs the moves at once,
                // before the list is indexed later.
                var newName = Path.ChangeExtension(fileName, "jpg");
                if (renameFunc != null)
                {
                    newName = renameFunc(newName, i) ?? newName;
                }

                // A file is moved only when its name changed, so File.Move is never asked to move
                // a file onto itself.
                if (newName != fileName)
                {
                    File.Move(Path.Combine(outputPath, fileName), Path.Combine(outputPath, newName));
                }
                return newName;
            }).ToList();

            // 非表示スライドを削る
            if (includesHiddenSlides == false)
            {
                // Slide index i is paired with image i, one image per slide in order. Example:
                // three slides with the second hidden return [name1, null, name3].
                foreach (var o in Slides.ToEnumerable()
                                        .Select((slide, i) => new {Index = i, IsHidden = slide.IsHidden()})
                                        .Where(v => v.IsHidden))
                {
                    FileUtils.DeleteFile(Path.Combine(outputPath, outputFileNames[o.Index]));
                    outputFileNames[o.Index] = null;
                }
            }

            return outputFileNames.ToArray();
        }
    }
}
