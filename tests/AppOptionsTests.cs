/*
 * Checks that AppOptions.Reset sets IsOption1Specified only for the exact argument "/Option1", not
 * for a lowercase, suffixed or slashless variant.
 */
using PowerPointConverter4Quamefen;
using Xunit;

namespace Tests
{
    public class AppOptionsTests
    {
        [Fact]
        public void Option1IsRecognisedOnlyAsAWholeArgument()
        {
            Assert.True(AppOptions.Instance.Reset(new[] {"pp2pp.exe", "/Option1"}).IsOption1Specified);
            Assert.False(AppOptions.Instance.Reset(new[] {"/option1", "/Option1x", "Option1"}).IsOption1Specified);
        }
    }
}
