// Stand-in for PowerPoint and its automation library (Microsoft.Office.Interop.PowerPoint): the
// application reads a .pptx deck itself (System.IO.Compression, System.Xml.Linq) and answers from
// it; slide images and videos are blank placeholders, nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Created by name, as COM activation does on Windows.
    /// </summary>
    [ProgId("PowerPoint.Application")]
    public class Application
    {
        public Presentations Presentations { get; } = new Presentations();

        public void Quit()
        {
            Presentations.CloseAll();
        }
    }

    public class Presentations : IEnumerable
    {
        private readonly List<Presentation> _opened = new List<Presentation>();

        /// <summary>
        /// Reads the whole deck at once; a missing file, or one that is not a deck, throws.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            var presentation = new Presentation(this, FileName);
            _opened.Add(presentation);
            return presentation;
        }

        internal bool Remove(Presentation presentation)
        {
            return _opened.Remove(presentation);
        }

        internal void CloseAll()
        {
            foreach (var presentation in _opened.ToArray())
                presentation.Close();
        }

        public IEnumerator GetEnumerator() => _opened.GetEnumerator();
    }

    public class Presentation
    {
        // EMUs per pixel at 96 dpi.
        private const int EmuPerPixel = 9525;
        private readonly Presentations _owner;
        private readonly int _width;
        private readonly int _height;

        public Slides Slides { get; }

        public PpMediaTaskStatus CreateVideoStatus { get; private set; } = PpMediaTaskStatus.ppMediaTaskStatusNone;

        internal Presentation(Presentations owner, string fileName)
        {
            _owner = owner;
            using (var package = ZipFile.OpenRead(fileName))
            {
                const string mainPart = "ppt/presentation.xml";
                var root = Ooxml.Load(package, mainPart);
                var size = root.Element(Ooxml.P + "sldSz");
                _width = (int) ((long?) size?.Attribute("cx") ?? 12192000) / EmuPerPixel;
                _height = (int) ((long?) size?.Attribute("cy") ?? 6858000) / EmuPerPixel;
                var slideParts = Ooxml.Relationships(package, mainPart).ToDictionary(o => o.Id, o => o.Part);
                var slideIds = root.Element(Ooxml.P + "sldIdLst")?.Elements(Ooxml.P + "sldId") ?? Enumerable.Empty<XElement>();
                Slides = new Slides(this, slideIds
                    .Select(o => slideParts[(string) o.Attribute(Ooxml.R + "id")])
                    .Select(part => Slide.Read(this, package, part))
                    .ToList());
            }
        }

        /// <summary>
        /// A deck closed already, by itself or by quitting the application, no longer exists.
        /// </summary>
        public void Close()
        {
            if (!_owner.Remove(this)) throw new COMException("The presentation has been closed.");
        }

        /// <summary>
        /// Only JPEG export is known: one blank, slide-sized image per slide, hidden ones too.
        /// </summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            if (FileFormat != PpSaveAsFileType.ppSaveAsJPG)
                throw new NotSupportedException(FileFormat.ToString());
            Directory.CreateDirectory(FileName);
            using (var image = new Bitmap(_width, _height))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.White);
                }
                foreach (Slide slide in Slides)
                {
                    image.Save(Path.Combine(FileName, $"Slide{slide.SlideIndex}.JPG"), ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// Queues the job and writes an empty placeholder video in the background; the status stays
        /// queued, then in progress, until it is written.
        /// </summary>
        public void CreateVideo(string FileName, bool UseTimingsAndNarrations, int DefaultSlideDuration,
            int VertResolution, int FramesPerSecond, int Quality)
        {
            CreateVideoStatus = PpMediaTaskStatus.ppMediaTaskStatusQueued;
            Task.Run(() =>
            {
                try
                {
                    CreateVideoStatus = PpMediaTaskStatus.ppMediaTaskStatusInProgress;
                    File.WriteAllBytes(FileName, new byte[0]);
                    CreateVideoStatus = PpMediaTaskStatus.ppMediaTaskStatusDone;
                }
                catch (Exception)
                {
                    CreateVideoStatus = PpMediaTaskStatus.ppMediaTaskStatusFailed;
                }
            });
        }
    }

    /// <summary>
    /// Reads the parts of a deck's package.
    /// </summary>
    internal static class Ooxml
    {
        public static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        public static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        public static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        public static readonly XNamespace P14 = "http://schemas.microsoft.com/office/powerpoint/2010/main";
        private static readonly XNamespace PackageRelationships = "http://schemas.openxmlformats.org/package/2006/relationships";

        public static XElement Load(ZipArchive package, string part)
        {
            var entry = package.GetEntry(part) ?? throw new InvalidDataException($"The deck has no part '{part}'.");
            using (var stream = entry.Open())
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// The internal relationships of a part, each target resolved against the part's folder.
        /// </summary>
        public static IEnumerable<(string Id, string Type, string Part)> Relationships(ZipArchive package, string part)
        {
            var folder = part.Substring(0, part.LastIndexOf('/') + 1);
            var relsPart = folder + "_rels/" + part.Substring(folder.Length) + ".rels";
            if (package.GetEntry(relsPart) == null) return Enumerable.Empty<(string, string, string)>();
            var partUri = new Uri("http://deck/" + part);
            return Load(package, relsPart).Elements(PackageRelationships + "Relationship")
                .Where(o => (string) o.Attribute("TargetMode") != "External")
                .Select(o => ((string) o.Attribute("Id"), (string) o.Attribute("Type"),
                    Uri.UnescapeDataString(new Uri(partUri, (string) o.Attribute("Target")).AbsolutePath.TrimStart('/'))))
                .ToList();
        }
    }
}
