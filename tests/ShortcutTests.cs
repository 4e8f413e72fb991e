/*
 * Checks that FileUtils.GetShortcutTargetFile reads the target path stored in the talk.lnk
 * shortcut beside the test binaries.
 */
using System;
using System.IO;
using GarreNix;
using Xunit;

namespace Tests
{
    public class ShortcutTests
    {
        [Fact]
        public void ADroppedShortcutIsResolvedToItsTarget()
        {
            var shortcut = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Decks", "talk.lnk");
            Assert.Equal(@"C:\Decks\talk.pptx", FileUtils.GetShortcutTargetFile(shortcut));
        }
    }
}
