/*
 * Checks the project's own Queue and ObservableQueue. Queue refuses a unit equal to one already
 * queued and gives null when empty; ObservableQueue hands a unit to subscribers only while running
 * is allowed and the queue is not finished.
 */
using System;
using System.IO;
using PowerPointConverter4Quamefen;
using Xunit;

namespace Tests
{
    public class QueueTests
    {
        private readonly PowerPointConverter4Quamefen.Model.PresentationLanguage _language = new MainWindowViewModel().SelectedPresentationLanguage.Value;

        /// <summary>
        /// Attaches a conversion, which the queue's equality check needs; nothing here runs it.
        /// </summary>
        private RequestUnit ConvertRequest(string path)
        {
            var unit = RequestUnit.CreateWithPptFile(new FileInfo(path), _language);
            unit.ConvertProcess = new PowerPointProcess(path, _language);
            return unit;
        }

        [Fact]
        public void AnItemEqualToAQueuedOneIsRefused()
        {
            var queue = new Queue<RequestUnit>();
            var first = ConvertRequest(Path.Combine(Path.GetTempPath(), "Deck.pptx"));
            Assert.True(queue.Enqueue(first));
            // Deck.pptx and DECK.pptx count as equal, so the comparison ignores case in the path.
            Assert.False(queue.Enqueue(ConvertRequest(Path.Combine(Path.GetTempPath(), "DECK.pptx"))));
            Assert.True(queue.Enqueue(ConvertRequest(Path.Combine(Path.GetTempPath(), "other.pptx"))));

            // Without a conversion a unit equals no other, not even itself.
            var upload = RequestUnit.CreateWithZipFile(new FileInfo("deck.quamefen.zip"));
            Assert.True(queue.Enqueue(upload));
            Assert.True(queue.Enqueue(upload));
            // Two converted decks plus the same upload twice make four.
            Assert.Equal(4, queue.Count);

            Assert.Same(first, queue.Dequeue());
            queue.Clear();
            // Dequeue on an empty queue returns null instead of throwing.
            Assert.Null(queue.Dequeue());
        }

        [Fact]
        public void RunNextHandsTheItemOnAndDisposesIt()
        {
            var zip = new FileInfo(Path.GetTempFileName());
            var unit = RequestUnit.CreateWithZipFile(zip);
            unit.UploadProcess = new UploadProcess(zip);
            var queue = new ObservableQueue<RequestUnit>();
            var seen = false;
            queue.Subscribe(o => seen = o == unit && File.Exists(zip.FullName));
            queue.Enqueue(unit);

            // Nothing runs until CanRunNext is set.
            Assert.False(queue.RunNext());
            queue.CanRunNext = true;
            Assert.True(queue.RunNext());
            Assert.True(seen);
            // The subscriber saw the zip still present and it is deleted afterwards, so the
            // cleanup follows delivery.
            Assert.False(File.Exists(zip.FullName));
            Assert.False(queue.RunNext());

            queue.Finish();
            queue.Enqueue(RequestUnit.CreateWithZipFile(zip));
            // CanRunNext is still true here, so it is Finish that stops further runs.
            Assert.False(queue.RunNext());
        }
    }
}
