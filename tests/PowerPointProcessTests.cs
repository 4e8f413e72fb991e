/*
 * Runs PowerPointProcess end to end on copies of the sample deck, placed in a fresh temporary
 * folder per test that Dispose deletes with all its contents. The tests cover a successful
 * conversion into a zip, how a completed state holds against a later fault, cancelling by
 * disposal, and a file that is not a deck. English is picked from the view model's languages by
 * name, and Single fails unless exactly one matches.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PowerPointConverter4Quamefen;
using Xunit;

namespace Tests
{
    public class PowerPointProcessTests : IDisposable
    {
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        private readonly PowerPointConverter4Quamefen.Model.PresentationLanguage _english = new MainWindowViewModel().PresentationLanguages.Single(o => o.Value.Name == "en");

        public void Dispose()
        {
            _folder.Delete(true);
        }

        [Fact]
        public async Task ADeckIsConvertedIntoAZipBesideIt()
        {
            var deck = Path.Combine(_folder.FullName, "talk.pptx");
            File.Copy(PowerPointLibraryTests.Deck, deck);
            using (var process = new PowerPointProcess(deck, _english))
            {
                Assert.Same(process, await process.RunAsync());
                Assert.True(process.IsSucceeded);
                // The zip takes the deck's name without extension plus .quamefen.zip: talk.pptx
                // gives talk.quamefen.zip in the same folder.
                Assert.Equal(Path.Combine(_folder.FullName, "talk.quamefen.zip"), process.ResultFile.FullName);
                using (var zip = ZipFile.OpenRead(process.ResultFile.FullName))
                {
                    var json = zip.Entries.Single(o => o.Name == "presen.json");
                    var folder = json.FullName.Substring(0, json.FullName.Length - json.Name.Length);
                    JObject presen;
                    using (var reader = new StreamReader(json.Open())) presen = JObject.Parse(reader.ReadToEnd());
                    Assert.Equal("talk", (string) presen["presen_name"]);
                    Assert.Equal("en", (string) presen["presen_lang"]);
                    var slides = presen["slide_info_list"].ToArray();
                    // Hidden slide 2 is left out but the others keep their original numbers, and
                    // the \r between note paragraphs becomes \n in say_text.
                    Assert.Equal(new[] {1, 3}, slides.Select(o => (int) o["page_no"]));
                    Assert.Equal(new[] {"First line\nSecond line", "Third"}, slides.Select(o => (string) o["say_text"]));
                    // Image names are resolved relative to presen.json's own folder, which is
                    // empty when the file sits at the top of the zip.
                    Assert.All(slides, o => Assert.NotNull(zip.GetEntry(folder + (string) o["image_file_name"])));
                }
            }
        }

        [Fact]
        public async Task ACompletedProcessStaysAsItEnded()
        {
            var deck = Path.Combine(_folder.FullName, "talk.pptx");
            File.Copy(PowerPointLibraryTests.Deck, deck);
            using (var process = new PowerPointProcess(deck, _english))
            {
                await process.RunAsync();
                var completed = false;
                // The subscriber sees true at once, so IsCompletedReactive hands its current value
                // to each new subscriber.
                process.IsCompletedReactive.Subscribe(o => completed = o);
                Assert.True(completed);
                // Once completed, a later SetFaulted changes nothing: the run still counts as
                // succeeded and no exception is kept.
                process.SetFaulted(new Exception());
                Assert.True(process.IsSucceeded);
                Assert.Null(process.Exception);
            }
            // A process faulted before it ran completes as well.
            using (var process = new PowerPointProcess(deck, _english))
            {
                var completed = false;
                process.IsCompletedReactive.Subscribe(o => completed = o);
                process.SetFaulted(new Exception());
                Assert.True(completed && process.IsFaulted);
            }
        }

        [Fact]
        public async Task DisposingCancelsARunningProcess()
        {
            var deck = Path.Combine(_folder.FullName, "talk.pptx");
            File.Copy(PowerPointLibraryTests.Deck, deck);
            var process = new PowerPointProcess(deck, _english);
            // Disposed right after RunAsync starts, without awaiting it, so the run is cancelled
            // while under way.
            var run = process.RunAsync();
            process.Dispose();
            // ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
            Assert.True(process.IsCompleted && process.IsCanceled);
            Assert.False(process.IsSucceeded);
            // Path.ChangeExtension on talk.pptx gives talk.quamefen.zip, the result path; a
            // cancelled run leaves no such file.
            Assert.False(File.Exists(Path.ChangeExtension(deck, "quamefen.zip")));
        }

        [Fact]
        public async Task ADeckThatCannotBeOpenedLeavesTheProcessFaulted()
        {
            var deck = Path.Combine(_folder.FullName, "broken.pptx");
            // A text file under a .pptx name, so opening it fails, RunAsync throws and the process
            // ends faulted with no result file.
            File.WriteAllText(deck, "not a deck");
            using (var process = new PowerPointProcess(deck, _english))
            {
                await Assert.ThrowsAnyAsync<Exception>(() => process.RunAsync());
                Assert.True(process.IsCompleted && process.IsFaulted);
                Assert.Null(process.ResultFile);
            }
        }
    }
}
