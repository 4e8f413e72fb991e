/*
 * Exercises the GarreNix.PowerPoint wrapper against a three-slide sample deck whose second slide
 * is hidden. xUnit builds a new instance for each test, so every test creates its own
 * PowerPointApplication, opens the deck read-only in the constructor and disposes deck and
 * application in Dispose. The tests cover reading notes, hidden state, transitions and animation
 * timing, exporting images and video, cloning a slide, and how disposal closes decks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarreNix.PowerPoint;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace Tests
{
    public class PowerPointLibraryTests : IDisposable
    {
        /// <summary>
        /// Shared with PowerPointProcessTests, which copies the deck into its own folder before
        /// converting it.
        /// </summary>
        public static readonly string Deck = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Decks", "deck.pptx");

        private readonly PowerPointApplication _app = new PowerPointApplication();
        private readonly GarreNix.PowerPoint.Presentation _presentation;
        private readonly Slide[] _slides;

        public PowerPointLibraryTests()
        {
            _presentation = _app.OpenAsReadonly(Deck);
            _slides = _presentation.GetSlides().ToArray();
        }

        /// <summary>
        /// Also runs after DisposingClosesTheDeckAndQuitsTheApplication has already disposed both,
        /// so a second Dispose of each has to pass quietly.
        /// </summary>
        public void Dispose()
        {
            _presentation.Dispose();
            _app.Dispose();
        }

        [Fact]
        public async Task PowerPointCanBeStarted()
        {
            Assert.True(await PowerPointApplication.IsInstalledAsync());
        }

        [Fact]
        public void DisposingClosesTheDeckAndQuitsTheApplication()
        {
            var presentations = _app.Presentations;
            Assert.Single(presentations.Cast<object>());
            _presentation.Dispose();
            Assert.Null(_presentation.Raw);
            Assert.Empty(presentations.Cast<object>());
            var left = _app.OpenAsReadonly(Deck);
            // A PowerPoint the user had open already can't be told from ours, so it is left alone.
            var running = StartProcessNamedPowerPoint();
            _app.Dispose();
            Assert.False(running.HasExited);
            running.Kill();
            Assert.Null(_app.Application);
            Assert.Empty(presentations.Cast<object>());
            // Its deck was closed with the application.
            left.Dispose();
        }

        private static Process StartProcessNamedPowerPoint()
        {
            // The copy is named POWERPNT in a folder of its own, so the running process shows
            // under that name; deleting the folder right after start does not stop it on the
            // Unix-style host that provides /bin/sleep.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "POWERPNT");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("/bin/sleep", path);
            var process = Process.Start(path, "60");
            Directory.Delete(Path.GetDirectoryName(path), true);
            return process;
        }

        [Fact]
        public void AMissingDeckCannotBeOpened()
        {
            var path = Path.Combine(Path.GetTempPath(), "missing.pptx");
            // Assert.Throws matches the exact type, so a plain Exception is required here, not a
            // subclass such as FileNotFoundException.
            var ex = Assert.Throws<Exception>(() => _app.OpenAsReadonly(path));
            Assert.Equal($"Can't open '{path}'", ex.Message);
        }

        [Fact]
        public void SlideImagesAreExportedRenamedWithoutHiddenSlides()
        {
            // A folder name with an extension goes through a temporary subfolder.
            var output = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".images"));
            output.Create();
            File.WriteAllText(Path.Combine(output.FullName, "old.txt"), "");
            try
            {
                // The index given to the namer counts hidden slides too: slide 3 has i = 2 and
                // becomes 3.jpg, while hidden slide 2 gets null and no file. old.txt is gone
                // afterwards, so earlier contents of the folder are removed.
                var names = _presentation.SaveSlideImagesAsJpg(output, false, (name, i) => $"{i + 1}.jpg");
                Assert.Equal(new[] {"1.jpg", null, "3.jpg"}, names);
                Assert.Equal(new[] {"1.jpg", "3.jpg"}, output.GetFileSystemInfos().Select(o => o.Name).OrderBy(o => o));
            }
            finally
            {
                output.Delete(true);
            }
        }

        [Fact]
        public void NotesAreReadFromTheNotesBody()
        {
            // PowerPoint separates paragraphs with \r; a slide without notes gives null rather
            // than an empty string.
            Assert.Equal("First line\rSecond line", _slides[0].GetNotes());
            Assert.Null(_slides[1].GetNotes());
        }

        [Fact]
        public void SlidesAreHiddenAndShown()
        {
            Assert.False(_slides[0].IsHidden());
            // Hide and Show return the slide's previous hidden state: msoFalse when a visible
            // slide is hidden, msoTrue when a hidden one is shown.
            Assert.Equal(Microsoft.Office.Core.MsoTriState.msoFalse, _slides[0].Hide());
            Assert.True(_slides[0].IsHidden());
            Assert.Equal(Microsoft.Office.Core.MsoTriState.msoTrue, _slides[0].Show());
            Assert.False(_slides[0].IsHidden());
            // HideAllSlides returns each slide's state before hiding it, which shows slide 2 is
            // hidden in the deck from the start.
            Assert.Equal(new[] {false, true, false}, _presentation.Raw.HideAllSlides().ToArray());
            Assert.All(_slides, o => Assert.True(o.IsHidden()));
        }

        [Fact]
        public void TransitionsAreRead()
        {
            // Slide 1 advances after 3 seconds only; slide 3 has no entry effect and waits for a
            // click.
            var timed = _slides[0].SlideShowTransition;
            Assert.True(timed.HasEntryEffect() && timed.IsAdvanceOnTime() && !timed.IsAdvanceOnClick());
            Assert.Equal(3f, timed.AdvanceTime);
            var plain = _slides[2].SlideShowTransition;
            Assert.True(!plain.HasEntryEffect() && !plain.IsAdvanceOnTime() && plain.IsAdvanceOnClick());
        }

        [Fact]
        public void AnimationsAreSplitIntoClickSteps()
        {
            // Click 2 s, after-previous 1.5 s, with-previous 3 s beside it; then a click of 0.5 s
            // delay and 1 s played twice.
            var steps = _slides[2].GetDividableAnimations();
            // Traced: step 1 runs from 0 to 5, since the after-previous effect starts at 2 s with
            // the 3 s effect beside it, and holds three effects; step 2 lasts 0.5 + 1 × 2 = 2.5 s,
            // so the slide takes 7.5 s.
            Assert.Equal(2, steps.Length);
            Assert.All(steps, o => Assert.True(o.IsPageClickTrigger()));
            Assert.Equal(new[] {0f, 5f}, steps.Select(o => o.Position));
            Assert.Equal(new[] {5f, 2.5f}, steps.Select(o => o.Duration));
            Assert.Equal(new[] {3, 1}, steps.Select(o => o.Effects.Count));
            Assert.Equal(7.5f, steps.GetSlideTime());
            Assert.Empty(_slides[0].GetDividableAnimations());
        }

        [Fact]
        public void TheDeckIsExportedAsVideo()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmv");
            try
            {
                _presentation.Raw.CreateWmvFile(path, 5);
                var status = _presentation.Raw.CreateVideoStatus;
                // The status is read straight after the call, so CreateWmvFile must return only
                // once the export has finished.
                Assert.Equal(PpMediaTaskStatus.ppMediaTaskStatusDone, status);
                Assert.True(File.Exists(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ASlideIsClonedAfterItself()
        {
            var clone = _slides[0].Clone();
            // The clone is inserted right after its source, pushing the former slide 2 to index 3
            // while its Slide object still refers to it.
            Assert.Equal(2, clone.SlideIndex);
            Assert.Equal(3, _slides[1].SlideIndex);
            Assert.Equal(_slides[0].Shapes.ToEnumerable().Select(o => o.TextFrame.TextRange.Text),
                clone.Shapes.ToEnumerable().Select(o => o.TextFrame.TextRange.Text));
            Assert.Equal("First line\rSecond line", clone.GetNotes());
            Assert.True(clone.SlideShowTransition.HasEntryEffect() && clone.SlideShowTransition.IsAdvanceOnTime());
            Assert.Equal("chime.wav", clone.SlideShowTransition.SoundEffect.Name);
        }
    }
}
